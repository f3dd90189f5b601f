/*
 * Draws a 98 by 98 tile minimap centred on the camera into the top-right corner of the screen. A
 * background thread fills the pixels array while holding a lock on the texture, then waits on evt.
 * ApplyTexture runs at most every 0.1 s: it stores the camera centre, signals the thread and
 * uploads the pixels. Draw renders the map and its frame as two quads. Setup must run before the
 * other calls, and a server starts no thread and skips applying and drawing.
 */
using System.Threading;

using UnityEngine;
using System;

public class MiniMapRenderer
{
	private static Timer updateRate = new Timer(0.1f);
	/// <summary>
	/// Created signalled, so the thread's first wait returns immediately without waiting for
	/// ApplyTexture.
	/// </summary>
	private static AutoResetEvent evt = new AutoResetEvent(true);

	public static bool running = true;

	static int width = 98;
	static int height = 98;

	/// <summary>
	/// The eight tiles around a cell, set in Setup and used to test whether light can reach a tile.
	/// </summary>
	static Point[] neighbours = new Point[8];

	private static Texture2D texture;
	private static Color32[] pixels;
	private static Material material;

	private static Thread updateThread;

	static Vector2 cameraMiddle;

    private static Texture2D mapFrameTexture;
    static Material mapFrameMaterial;
	public static void Setup()
	{
		neighbours[0] = new Point(0, -1);
		neighbours[1] = new Point(1, -1);
		neighbours[2] = new Point(1, 0);
		neighbours[3] = new Point(1, 1);
		neighbours[4] = new Point(0, 1);
		neighbours[5] = new Point(-1, 1);
		neighbours[6] = new Point(-1, 0);
		neighbours[7] = new Point(-1, -1);

		texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		texture.filterMode = FilterMode.Point;
		pixels = texture.GetPixels32();
		material = new Material(Shader.Find("GUI/Text Shader"));
		material.mainTexture = texture;

        mapFrameTexture = gc.system.getContent().Load<Texture2D>("Sprites/gui/MapFrame");
        mapFrameMaterial = new Material(Shader.Find("GUI/Text Shader"));
        mapFrameMaterial.mainTexture = mapFrameTexture;

        // Don't need to do this for the server...
        if (!gc.net.IsServer)
        {
            // Only non-server instances start the thread, at the lowest priority.
            updateThread = new Thread(UpdateTexture);
            updateThread.Priority = System.Threading.ThreadPriority.Lowest;
            updateThread.Start();
        }
	}

	static void UpdateTexture()
	{
		while (true)
		{
			try
			{
				if (!running)
					break;

				lock (texture)
				{
					if (EGame.i == null)
						continue;

					if (EGame.i.currentWorld == null)
						continue;

					if (!(EGame.i.currentWorld is EdgeDynamicWorld))
						continue;

					EdgeDynamicWorld world = (EdgeDynamicWorld)EGame.i.currentWorld;

					if (!world.ready)
						continue;

					// The window starts half its size below and left of the camera tile; camera
					// (500, 300) gives startX 451, startY 251, covering 451..548.
					int startX = (int)cameraMiddle.x - (width / 2);
					int startY = (int)cameraMiddle.y - (height / 2);

					int xx = 0;

					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							Color32 col = Color.black;
							// A tile is shown in colour if any of its eight neighbours has an
							// empty foreground with an empty or glass background, or if the
							// lighting marks the tile itself as lit; otherwise it stays black.
							bool neighbourLight = false;

							for (int i = 0; i < neighbours.Length; i++)
							{
								var fg = world.GetForeground(x + startX + neighbours[i].x, y + startY + neighbours[i].y);
								var bg = world.GetBackground(x + startX + neighbours[i].x, y + startY + neighbours[i].y);

								if (fg == TerrainType.Empty)
								{
									if (bg == TerrainType.Empty || TileRules.IsGlass(bg))
									{
										neighbourLight = true;
										break;
									}
								}
							}

							if (neighbourLight || IsPointInLight(world, x + startX, y + startY))
							{
                                var tt = world.GetForeground(x + startX, y + startY);
								col = TileRules.GetColor(tt);

								// An empty foreground shows the background tile's colour at half
								// strength, blended halfway toward black.
								if (tt == TerrainType.Empty)
								{
									col = Color.Lerp(Color.black, TileRules.GetColor(world.GetBackground(x + startX, y + startY)), 0.5f);
								}
							}

							// The camera's own tile is drawn neon blue.
							if ((int)cameraMiddle.x == x + startX && (int)cameraMiddle.y == y + startY)
							{
								col = XKCDColors.NeonBlue;
							}
							// Pixels are written row by row, starting from startY, in the order
							// GetPixels32 uses.
							pixels[xx++] = col;
						}
					}
				}
				// Blocks until ApplyTexture signals, so one pass is made per update tick.
				evt.WaitOne();
			}
			catch (Exception)
			{
			}
		}
	}

	private static bool IsPointInLight(EdgeDynamicWorld world, int x, int y)
	{
		return world.nLighting.IsPointInLight(x, y);
	}

	public static void ApplyTexture()
	{
		if (gc.net.IsServer)
			return;

		// When running is false, the update thread is also aborted from here.
		if (!running)
			updateThread.Abort();

		if (!updateRate.expired())
			return;

		updateRate.reset();
		// The camera centre is stored before signalling, so the pass woken next uses it.
		cameraMiddle = gc.system.WorldScreenCenter;

		evt.Set();

		texture.SetPixels32(pixels);
		texture.Apply();
	}

	public static void Draw()
	{		
		if (gc.net.IsServer)
			return;

		GL.PushMatrix();

		for (int i = 0; i < material.passCount; i++)
		{
			material.SetPass(i);

			GL.LoadOrtho();
			// Screen origin is bottom-left, so this 200 by 200 viewport sits in the top-right
			// corner.
			GL.Viewport(new Rect(Screen.width - 200, Screen.height - 200, 200, 200));

			GL.Begin(GL.QUADS);
			GL.TexCoord2(0, 0);    GL.Vertex3(0, 0, 0);
			// The map samples V from 0 to -1, unlike the frame's 0 to 1, so it is read in the
			// opposite vertical direction.
			GL.TexCoord2(0, -1);   GL.Vertex3(0, 1, 0);
			GL.TexCoord2(1, -1);   GL.Vertex3(1, 1, 0);
			GL.TexCoord2(1, 0);    GL.Vertex3(1, 0, 0);
			GL.End();
		}

		GL.PopMatrix();

        // The frame texture is drawn second, in the same viewport, so it sits over the map.
        GL.PushMatrix();
        for (int i = 0; i < mapFrameMaterial.passCount; i++)
        {
            mapFrameMaterial.SetPass(i);

            GL.LoadOrtho();
            GL.Viewport(new Rect(Screen.width - 200, Screen.height - 200, 200, 200));

            GL.Begin(GL.QUADS);
            GL.TexCoord2(0, 0); GL.Vertex3(0, 0, 0);
            GL.TexCoord2(0, 1); GL.Vertex3(0, 1, 0);
            GL.TexCoord2(1, 1); GL.Vertex3(1, 1, 0);
            GL.TexCoord2(1, 0); GL.Vertex3(1, 0, 0);
            GL.End();
        }

        GL.PopMatrix();
	}
}
