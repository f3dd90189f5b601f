/*
 * Light description: brightness, radius, Vector2 start and end points, and a color.
 */
using UnityEngine;


public struct VehicleLight
{
	public float brightness;
	public float radius;
	public Vector2 start;
	public Vector2 end;
	public Color color;
}
