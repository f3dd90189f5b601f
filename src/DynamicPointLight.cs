/*
 * Point light drawn as a square of side 2*radius centred on Position.
 */
using UnityEngine;

public class DynamicPointLight : DynamicLight
{
	public float radius;

	public override void Draw()
	{
		var bl = Position + new Vector2(-radius, -radius);
		var br = Position + new Vector2(radius, -radius);
		var tr = Position + new Vector2(radius, radius);
		var tl = Position + new Vector2(-radius, radius);
		GL.TexCoord2(1, 0);
		GL.Vertex3(bl.x, bl.y, 0);
		GL.TexCoord2(1, 1);
		GL.Vertex3(br.x, br.y, 0);
		GL.TexCoord2(0, 1);
		GL.Vertex3(tr.x, tr.y, 0);
		GL.TexCoord2(0, 0);
		GL.Vertex3(tl.x, tl.y, 0);
	}

	public override bool InsideLight(int x, int y)
	{
		// Compares squared distances, so no square root is needed. A point exactly at radius is
		// outside.
		var delta = (new Vector2(x, y) - Position).sqrMagnitude;
		if (delta < (radius * radius))
			return true;
		return false;
	}
}
