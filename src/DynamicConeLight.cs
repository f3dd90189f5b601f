/*
 * Draws a cone light as squares placed along the line from Position to end, with size growing
 * along the way.
 */
using UnityEngine;

public class DynamicConeLight : DynamicLight
{
	public Vector2 end;
	public float startWidth;
	public float endWidth;

	public override void Draw()
	{
		Vector2 position = Vector2.zero;
		Vector2 delta = end - Position;
		float angle = Mathf.Atan2(delta.y, delta.x);
		Quaternion rotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);

		while (position.sqrMagnitude < delta.sqrMagnitude)
		{
			// The ratio of squared distances, from 0 at the start toward 1 at the end.
			float width = (position.sqrMagnitude / delta.sqrMagnitude);
			Vector2 bl = Position + position + new Vector2(-width, -width);
			Vector2 br = Position + position + new Vector2(width, -width);
			Vector2 tr = Position + position + new Vector2(width, width);
			Vector2 tl = Position + position + new Vector2(-width, width);
			GL.TexCoord2(1, 0);
			GL.Vertex3(bl.x, bl.y, 0);
			GL.TexCoord2(1, 1);
			GL.Vertex3(br.x, br.y, 0);
			GL.TexCoord2(0, 1);
			GL.Vertex3(tr.x, tr.y, 0);
			GL.TexCoord2(0, 0);
			GL.Vertex3(tl.x, tl.y, 0);
			// The step is a quarter of the largest of width, startWidth and endWidth.
			Vector2 iter = rotation * new Vector2(Mathf.Max(width, startWidth, endWidth) / 4, 0);
			// With startWidth and endWidth 0, the first step is zero, so only one square is drawn.
			if (iter.sqrMagnitude == 0)
				break;
			position += iter;
		}
	}
}
