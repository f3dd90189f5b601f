/*
 * Fills the whole terrain grid, indexed [y, x], with one tile type in both foreground and
 * background. It then clears a 10×10 foreground pocket and places the exit portal at (500, 504),
 * inside that pocket.
 */
using LibNoise;
using LibNoise.Generator;
using Jurassic;
using Jurassic.Library;


[Factory("WorldGenerators", "Indoor")]
public class IndoorGenerator :AlternateWorldGenerator
{
	public static TerrainType terrainType = TerrainType.StructureAluminum;

	public IndoorGenerator ()
	{
	}

	public override void DoProcess(object userData)
	{
		for(int x = 0; x < width; x++)
		{
			for(int y = 0; y < height; y++)
			{
				terrain[y, x].foreground = terrainType;
				terrain[y, x].background = terrainType;
			}
		}
		// Covers x and y from 495 to 504, so width and height must exceed 504.
		for(int x = 495; x < 505; x++)
		{
			for(int y = 495; y < 505; y++)
			{
				terrain[y, x].foreground = TerrainType.Empty;
			}
		}
		
		createExitPortal(userData, 500, 504);
	}
}
