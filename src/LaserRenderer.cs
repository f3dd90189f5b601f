/*
 * Emits quad vertices for laser visuals into a GL block that the caller has already opened.
 * DrawHit scatters randomly rotated flash squares at a beam's ends. DrawBeam tiles overlapping
 * squares along the segment and pushes each one sideways by a chosen noise function of distance
 * and time.
 */
using System;
using UnityEngine;

public class LaserRenderer
{
	public LaserRenderer()
	{
	}

	public static void DrawHit(float width, float startX, float startY, float endX, float endY, bool hit, System.Random rand)
	{
		Vector2 start = new Vector2(startX, startY);
		Vector2 end = new Vector2(endX, endY);
		
		// Four squares of side 2 * width are stacked at the start, each turned by a whole-degree
		// angle drawn from rand; a Random with the same seed gives the same flash, because a fixed
		// number of draws is taken.
		for(int i = 0; i < 4; i++)
		{
            Quaternion rot = Quaternion.Euler(0, 0, rand.Next(0, 360));
            Vector2 topLeft = (Vector2)start + (Vector2)(rot * new Vector2(-width, -width));
			Vector2 topRight = (Vector2)start + (Vector2)(rot * new Vector2(width, -width));
			Vector2 bottomRight = (Vector2)start + (Vector2)(rot * new Vector2(width, width));
			Vector2 bottomLeft = (Vector2)start + (Vector2)(rot * new Vector2(-width, width));

			// These coordinates sample only the quarter of the texture with u from 0.5 to 1 and v
			// from 0 to 0.5.
			GL.TexCoord2(1, 0);
			GL.Vertex3(topLeft.x, topLeft.y, 0);

			GL.TexCoord2(1, 0.5f);
			GL.Vertex3(topRight.x, topRight.y, 0);

			GL.TexCoord2(0.5f, 0.5f);
			GL.Vertex3(bottomRight.x, bottomRight.y, 0);

			GL.TexCoord2(0.5f, 0);
			GL.Vertex3(bottomLeft.x, bottomLeft.y, 0);
		}

		// The end point gets its own flash only when hit is true.
		if (hit)
		{
			for (int i = 0; i < 4; i++)
			{
				Quaternion rot = Quaternion.Euler(0, 0, rand.Next(0, 360));
				Vector2 topLeft = (Vector2)end + (Vector2)(rot * new Vector2(-width, -width));
				Vector2 topRight = (Vector2)end + (Vector2)(rot * new Vector2(width, -width));
				Vector2 bottomRight = (Vector2)end + (Vector2)(rot * new Vector2(width, width));
				Vector2 bottomLeft = (Vector2)end + (Vector2)(rot * new Vector2(-width, width));

				GL.TexCoord2(1, 0);
				GL.Vertex3(topLeft.x, topLeft.y, 0);

				GL.TexCoord2(1, 0.5f);
				GL.Vertex3(topRight.x, topRight.y, 0);

				GL.TexCoord2(0.5f, 0.5f);
				GL.Vertex3(bottomRight.x, bottomRight.y, 0);

				GL.TexCoord2(0.5f, 0);
				GL.Vertex3(bottomLeft.x, bottomLeft.y, 0);
			}
		}
		
	}

	public static void DrawBeam(float width, float startX, float startY, float endX, float endY, LaserNoiseType noiseType, float noiseOffset, float noiseSampleScale, float noiseMagnitude, float noiseSpeed)
	{
		Vector2 start = new Vector2(startX, startY);
		Vector2 end = new Vector2(endX, endY);

		Vector2 dir = end - start;

		float length = dir.magnitude;

		// rot turns the local x axis onto the start-to-end direction. It steers the step and the
		// noise offset, while the squares themselves stay axis-aligned.
		float angle = Mathf.Atan2(dir.y, dir.x);
		Quaternion rot = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);

		Vector2 pos = Vector2.zero;
		float count = width;
		float timer = 0;
        float time = Time.time * 0.5f;
		// With a zero width the step below would be zero, so the loop could never reach the end.
		if (width == 0f)
			return;
		// Squares are laid every width / 2 until the walked distance reaches the segment length;
		// for length 10 and width 1 that is about 20 squares, at 0, 0.5, and so on up to 9.5.
		while (pos.sqrMagnitude < dir.sqrMagnitude)
		{
			float y = 0;
			switch (noiseType)
			{
				case LaserNoiseType.RollingPerlin:
					// Perlin results are shifted by 0.5 to centre them on zero. Cosine and sine
					// swing from -1 to 1, and Bellwave clips its cosine to ±0.5, which flattens
					// the crests.
					y = Mathf.PerlinNoise(pos.magnitude * noiseSampleScale, (time + noiseOffset) * noiseSpeed) - 0.5f;
					break;
				case LaserNoiseType.SlidingPerlin:
					y = Mathf.PerlinNoise((pos.magnitude + (time * noiseSpeed)) * noiseSampleScale + noiseOffset, 0) - 0.5f;
					break;
				case LaserNoiseType.GrowingPerlin:
					// Sampling on squared distance makes the pattern's frequency rise further
					// along the beam.
					y = Mathf.PerlinNoise(pos.sqrMagnitude * 0.01f * noiseSampleScale, (time + noiseOffset) * noiseSpeed) - 0.5f;
					break;
				case LaserNoiseType.Coswave:
					y = Mathf.Cos(((pos.magnitude + (time * noiseSpeed)) * noiseSampleScale) + noiseOffset);
					break;
				case LaserNoiseType.Sinwave:
					y = Mathf.Sin(((pos.magnitude + (time * noiseSpeed)) * noiseSampleScale) + noiseOffset);
					break;
                case LaserNoiseType.Bellwave:
                    y = Mathf.Cos(((pos.magnitude + (time * noiseSpeed)) * noiseSampleScale) + noiseOffset);
                    y = Mathf.Clamp(y, -0.5f, 0.5f);
                    break;
			}


			// The offset is perpendicular to the beam; an unlisted noise type leaves y at 0, which
			// gives a straight beam.
			Vector2 noise = (Vector2)(rot * new Vector2(0, y * noiseMagnitude));

			Vector2 topLeft = start + pos + new Vector2(-width, -width) + noise;
			Vector2 topRight = start + pos + new Vector2(width, -width) + noise;
			Vector2 bottomRight = start + pos + new Vector2(width, width) + noise;
			Vector2 bottomLeft = start + pos + new Vector2(-width, width) + noise;

			timer -= Time.deltaTime;

			GL.TexCoord2(1, 0);
			GL.Vertex3(topLeft.x, topLeft.y, 0);

			GL.TexCoord2(1, 1);
			GL.Vertex3(topRight.x, topRight.y, 0);

			GL.TexCoord2(0, 1);
			GL.Vertex3(bottomRight.x, bottomRight.y, 0);

			GL.TexCoord2(0, 0);
			GL.Vertex3(bottomLeft.x, bottomLeft.y, 0);

            Debug.DrawLine(topLeft, topRight, Color.blue, Time.deltaTime);
            Debug.DrawLine(topRight, bottomRight, Color.blue, Time.deltaTime);
            Debug.DrawLine(bottomRight, bottomLeft, Color.blue, Time.deltaTime);
            Debug.DrawLine(bottomLeft, topLeft, Color.blue, Time.deltaTime);

			pos += (Vector2)(rot * new Vector2(width / 2, 0));
		}
    }
}
