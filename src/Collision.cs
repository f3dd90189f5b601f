/// <summary>
/// Struct reporting collision on each axis, a normal vector, and whether a slope was hit.
/// </summary>
public struct Collision
{
	public bool x;

	public bool y;

	public float normalX;

	public float normalY;

	public bool isSlope;

	public Slope slope;
}
