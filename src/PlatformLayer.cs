/*
 * Builds the tile data for the platform layer of a tile renderer. updateTile recomputes a changed
 * tile and each of its six side and diagonal neighbours that is a platform. updateEdge checks
 * which of those six neighbours are filled and stores a piece number, offset by the platform type,
 * in data. GetEdge, SkipTile, the biome colour hooks and DrawOverlay then let the base renderer
 * read that data and decide what to draw.
 */
using System;
using UnityEngine;

public class PlatformLayer : nTileRenderer
{
	private const int NORTH_WEST = 0;
	private const int WEST = 1;
	private const int SOUTH_WEST = 2;
	private const int SOUTH_EAST = 3;
	private const int EAST = 4;
	private const int NORTH_EAST = 5;
	private Point[] uNeigh = new Point[6];
	private Point[] eNeigh = new Point[6];
	private static readonly int[] PLATFORM_EDGES = new int[128]; // Index for walls

	/// <summary>
	/// Scratch flags shared by every layer and overwritten on each updateEdge call; each index
	/// matches the direction constants above.
	/// </summary>
	static bool[] bSide = new bool[6];

	static int[] PLATFORM_SIDES = {
		0,  // North West
		1,  // West
		2,  // South West
		3,  // SouthEast
		4,  // East
		5   // NorthEast
	};

	public PlatformLayer(EdgeMap map, string spriteSheet, int tileSize, EdgeWorld world, ushort[,] data, int width, int height)
		: base(map, spriteSheet, tileSize, world, data, width, height)
	{
		// One image and one set of mesh lists per visible platform type, loaded from "Tiles/" plus
		// the sheet name, an underscore and the platform name.
		images = new Image[TileRules.visiblePlatforms.Length];
		terrainVerts = new BetterList<Vector3>[TileRules.visiblePlatforms.Length];
		terrainColors = new BetterList<Color32>[TileRules.visiblePlatforms.Length];
		terrainUVs = new BetterList<Vector2>[TileRules.visiblePlatformsIndexs.Length];
		terrainUV2s = new BetterList<Vector2>[TileRules.visiblePlatformsIndexs.Length];
		terrainTriangles = new BetterList<int>[TileRules.visiblePlatformsIndexs.Length];
		meshes = new Mesh[TileRules.visiblePlatformsIndexs.Length];

		for (int i = 0; i < images.Length; i++)
		{
			terrainVerts[i] = new BetterList<Vector3>();
			terrainColors[i] = new BetterList<Color32>();
			terrainUVs[i] = new BetterList<Vector2>();
			terrainUV2s[i] = new BetterList<Vector2>();
			terrainTriangles[i] = new BetterList<int>();
			string spritePath = "Tiles/" + spriteSheet+"_"+TileRules.visiblePlatforms[i];
			images[i] = new Image(spritePath);
		}

		PLATFORM_EDGES[0] = 4;
		PLATFORM_EDGES[5] = 2;
		PLATFORM_EDGES[7] = 2;
		PLATFORM_EDGES[7] = 2;
		PLATFORM_EDGES[7] = 2;
		PLATFORM_EDGES[5] = 2;
		PLATFORM_EDGES[5] = 2;
		PLATFORM_EDGES[5] = 2;
		PLATFORM_EDGES[7] = 2;
		PLATFORM_EDGES[7] = 2;
		PLATFORM_EDGES[7] = 2;
		PLATFORM_EDGES[2] = 5;
		PLATFORM_EDGES[2] = 5;
		PLATFORM_EDGES[3] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[6] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[3] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[6] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[7] = 5;
		PLATFORM_EDGES[7] = 5;
	}

	public override void updateTile(int x, int y)
	{
		uNeigh[NORTH_WEST].x = x - 1; uNeigh[NORTH_WEST].y = y - 1;
		uNeigh[WEST].x = x - 1; uNeigh[WEST].y = y;
		uNeigh[SOUTH_WEST].x = x - 1; uNeigh[SOUTH_WEST].y = y + 1;
		uNeigh[SOUTH_EAST].x = x + 1; uNeigh[SOUTH_EAST].y = y + 1;
		uNeigh[EAST].x = x + 1; uNeigh[EAST].y = y;
		uNeigh[NORTH_EAST].x = x + 1; uNeigh[NORTH_EAST].y = y - 1;

		for (int i = 0; i < 6; i++)
		{
			int edge = 0;

			// A neighbour outside the map keeps edge 0 and is never read from the world.
			if (uNeigh[i].y < 0 || uNeigh[i].y >= this.height || uNeigh[i].x < 0 || uNeigh[i].x >= this.width)
			{
				//On the Edge
			}
			else
			{
				edge = (byte)world.GetForeground(uNeigh[i].x, uNeigh[i].y);
			}

			// Only filled platform neighbours are recalculated, since their piece depends on this
			// tile.
			if (edge != (byte)TerrainType.Empty && world.IsPlatform(uNeigh[i].x, uNeigh[i].y) == true)
			{
				updateEdge(uNeigh[i].x, uNeigh[i].y);
			}
		}

		// An empty tile writes Empty straight into data instead of going through updateEdge.
		int foreground = (byte)world.GetForeground(x, y);
		if (foreground != (byte)TerrainType.Empty)
		{
			updateEdge(x, y);
		}
		else
		{
			this.data[y, x] = (ushort)TerrainType.Empty;
		}
	}

	public override void updateEdge(int x, int y)
	{

		// Non-platform tiles leave data unchanged.
		if (world.IsPlatform(x, y) == false)
			{
				return;
			}

		int foreground = (byte)world.GetForeground(x, y);

		eNeigh[0].x = x - 1; eNeigh[0].y = y - 1;
		eNeigh[1].x = x - 1; eNeigh[1].y = y;
		eNeigh[2].x = x - 1; eNeigh[2].y = y + 1;
		eNeigh[3].x = x + 1; eNeigh[3].y = y + 1;
		eNeigh[4].x = x + 1; eNeigh[4].y = y;
		eNeigh[5].x = x + 1; eNeigh[5].y = y - 1;


		for (int i = 0; i < 6; i++)
		{
			int edge = 0;

			if (eNeigh[i].x < 0 || eNeigh[i].x >= this.width || eNeigh[i].y < 0 || eNeigh[i].y >= this.height)
			{
				//On the Edge
			}
			else
			{
				edge = (byte)world.GetForeground(eNeigh[i].x, eNeigh[i].y);
			}

			// A side counts as filled when the neighbour's foreground is not Empty.
			bSide[i] = !(edge == (byte)TerrainType.Empty);
		}

		if (foreground != (byte)TerrainType.Empty)
		{
			int i = 0;

			// The first matching rule wins. West and east filled with both lower diagonals empty
			// gives 2. East filled, west empty and south-west filled gives 5. Anything that
			// matches no rule gives 4.
			if (bSide[3] && bSide[2] && !bSide[1] && !bSide[4])
				i = 4;
			else if (bSide[1] && bSide[4] && !bSide[2] && !bSide[3])
				i = 2;
			else if (bSide[4] && !bSide[1] && bSide[2])
				i = 5;
			else if (bSide[4] && !bSide[1] && !bSide[2] && !bSide[3])
				i = 1;
			else if (bSide[1] && !bSide[4] && !bSide[2] && !bSide[3])
				i = 3;
			else if (bSide[2] && !bSide[1])
				i = 5;
			else if (bSide[3] && !bSide[4])
				i = 6;
			else
				i = 4;

			// Each platform type owns a block of 28 values: piece 2 on the type with index 3
			// stores 2 + 28 × 2 = 58.
			ushort v = (ushort)(i + 28 * (TileRules.visiblePlatformsIndexs[foreground] - 1));

			data[y, x] = v;
		}
		else
		{
			data[y, x] = 0;
		}
	}

	public override int GetEdge(int x, int y)
	{
		// Outside the map reads as 0.
		if (x >= this.width || x < 0 || y >= this.height || y < 0)
		{
			return 0;
		}
		
		return data[y, x];
	}

	public override bool allowBiomeColor(int x, int y)
	{
		// Only dirt, rock, mud and clay take the biome tint.
		TerrainType terrain = world.GetForeground(x, y);
		switch (terrain)
		{
			case TerrainType.Dirt:
			case TerrainType.Rock:
			case TerrainType.Mud:
			case TerrainType.Clay:
					return true;

			default:
				return false;
		}
	}

	public override bool SkipTile(int x, int y)
	{
		return (world.IsPlatform(x, y) == false);
	}

	protected override UnityEngine.Color getBiomeColor(int x, int y)
	{
		Color ret = base.getBiomeColor(x, y);

		// Disabled tiles draw at half opacity.
		if (world.GetDisabled(x, y))
		{
			ret.a = 0.5f;
		}

		return ret;
	}

	public override bool DrawOverlay(int x, int y, int nx, int ny)
	{
		// dont check out of bounds
		if (x >= this.width || x < 0 || y >= this.height || y < 0)
		{
			return false;
		}
		if (nx >= this.width || nx < 0 || ny >= this.height || ny < 0)
		{
			return false;
		}

		// An overlay is drawn only when both tiles are filled and the neighbour's terrain value is
		// lower, so at a border between two types only one side draws it.
		return (byte)world.GetForeground(nx, ny) < (byte)world.GetForeground(x, y) && (byte)world.GetForeground(nx, ny) != (byte)TerrainType.Empty && world.GetForeground(x, y) != TerrainType.Empty;
	}

}
