/*
 * Holds a BetterList of Vector3 vertices and a BetterList of Vector2 UV coordinates.
 */
using UnityEngine;


	public struct RenderStack
	{
		public BetterList<Vector3> verts;
		public BetterList<Vector2> uvs;
	}
