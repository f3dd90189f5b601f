/*
 * Trace result: hit position and tile, collision, and placeable and formation hit details.
 */
using UnityEngine;


public struct TraceResult
{
	public Vector2 pos;
	public Point tile;
	public Collision collision;

	public bool placeableHit;
	public bool formationHit;
	public Point placeableTile;
}
