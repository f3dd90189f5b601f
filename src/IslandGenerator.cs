/*
 * Draws a radius-30 circle of tiles around (500, 500), setting dirt only where y is above 500. It
 * then places the exit portal at the center. getIsSavedWorld reports true for worlds made this
 * way.
 */
using System;
using LibNoise;
using LibNoise.Generator;
using Jurassic;
using Jurassic.Library;


[Factory("WorldGenerators", "IslandWorld")]
public class IslandGenerator :AlternateWorldGenerator
{
	UnityEngine.Vector2 position;
	UnityEngine.Vector2 moveDirection = new UnityEngine.Vector2(1, 0);
	Random random = new Random();

	public IslandGenerator ()
	{
	}

	public override void DoProcess(object userData)
	{
			UnityEngine.Vector2 center = new UnityEngine.Vector2(500, 500);
		
			// The callback receives each cell of the circle, and the y test keeps only one half of
			// it.
			EdgeWorld.foreTileCircle((int)center.x, (int)center.y, width, height, 30, (int x, int y) =>
			{
				if(y > 500)
				{
					terrain[y, x].foreground = TerrainType.Dirt;
				}
			});

			createExitPortal(userData, 500, 500);
	}

	public override bool getIsSavedWorld() { return true; }
}
