/*
 * Renders a tile layer for per-tile states, with one sprite sheet and one effect image for each
 * non-zero state. data holds an edge index per tile. updateTile recomputes the changed tile and
 * any of its four neighbours that has a state, and updateEdge derives each index from which
 * neighbours share the same state and have foreground. OnPostDrawStack then draws an animated
 * effect over each drawn tile that SkipTile does not reject.
 */
using UnityEngine;

public class StateLayer : nTileRenderer
{
	private Image[] effects;

	private BetterList<TileRender>[] effectStack;

	public StateLayer(EdgeMap map, string spriteSheet, int tileSize, EdgeWorld world, ushort[,] data, int width, int height) : base(map, spriteSheet, tileSize, world, data, width, height)
	{
		// There are nine slots, one per state value 1 to 9, so slot i is built from state i + 1.
		this.images = new Image[9];
		this.terrainVerts = new BetterList<Vector3>[9];
		this.terrainColors = new BetterList<Color32>[9];
		this.terrainUVs = new BetterList<Vector2>[9];
		this.terrainUV2s = new BetterList<Vector2>[9];
		this.terrainTriangles = new BetterList<int>[9];
		this.meshes = new Mesh[TileRules.visibleIndexs.Length];

		this.effects = new Image[10];
		this.effectStack = new BetterList<TileRender>[9];

		for(int i = 0; i < images.Length; i++)
		{
			string path = "Images/TileSets/" + spriteSheet + "/State" + ((TileState)((byte)(i + 1)));

			terrainVerts[i] = new BetterList<Vector3>();
			terrainColors[i] = new BetterList<Color32>();
			terrainUVs[i] = new BetterList<Vector2>();
			terrainUV2s[i] = new BetterList<Vector2>();
			terrainTriangles[i] = new BetterList<int>();
			effectStack[i] = new BetterList<TileRender>();

			images[i] = new Image(path, "TileSetAnim");
			this.effects[i] = new Image(path + "/Effect");
		}
	}

	/// <summary>
	/// These shared scratch buffers are overwritten on every call.
	/// </summary>
	private static Point[] uNeigh = new Point[4];
	private static Point[] eNeigh = new Point[4];

	public override void updateTile (int x, int y)
	{
		base.updateTile (x, y);

		// Index 0 is y-1, 1 is x+1, 2 is y+1 and 3 is x-1, matching the SIDES bits used in
		// updateEdge.
		uNeigh[3].x = x - 1; uNeigh[3].y = y;
		uNeigh[2].x = x; uNeigh[2].y = y + 1;
		uNeigh[1].x = x + 1; uNeigh[1].y = y;
		uNeigh[0].x = x; uNeigh[0].y = y - 1;

		int self = (byte)world.GetState(x, y);

		for(int i = 0; i < 4; i++)
		{
			int neigh = 0;

			if(uNeigh[i].y >= 0 && uNeigh[i].y < height && uNeigh[i].x >= 0 && uNeigh[i].x < width)
			{
				if(uNeigh[i].x >= width || uNeigh[i].x < 0 || uNeigh[i].y >= height || uNeigh[i].y < 0)
				{
					continue;
				}

				neigh = (byte)world.GetState(uNeigh[i].x, uNeigh[i].y);
			}

			// A neighbour that has a state is re-edged because its mask depends on this tile.
			// Out-of-range neighbours stay 0 and are skipped.
			if(neigh != 0)
			{
				this.updateEdge(uNeigh[i].x, uNeigh[i].y);
			}
		}

		if(self != 0)
		{
			this.updateEdge(x, y);
		}
		else
		{
			// A tile with no state is cleared to 0, which makes SkipTile skip it.
			this.data[y, x] = 0;
		}
	}

	public override void updateEdge (int x, int y)
	{
		int self = (byte)world.GetState(x, y);
		if(self == 0)
		{
			this.data[y, x] = 0;
			return;
		}

		int side = 0;

		eNeigh[3].x = x - 1; eNeigh[3].y = y;
		eNeigh[2].x = x; eNeigh[2].y = y + 1;
		eNeigh[1].x = x + 1; eNeigh[1].y = y;
		eNeigh[0].x = x; eNeigh[0].y = y - 1;

		for(int i = 0; i < 4; i++)
		{
			int neigh = 0;
			int fore = 0;

			if(eNeigh[i].y >= 0 && eNeigh[i].y < height && eNeigh[i].x >= 0 && eNeigh[i].x < width)
			{
				if(eNeigh[i].x >= width || eNeigh[i].x < 0 || eNeigh[i].y >= height || eNeigh[i].y < 0)
				{
					continue;
				}

				neigh = (byte)world.GetState(eNeigh[i].x, eNeigh[i].y);
				fore = (byte)world.GetForeground(eNeigh[i].x, eNeigh[i].y);
			}

			// Only an in-range neighbour with the same state and a non-zero foreground sets a side
			// bit.
			if(neigh == self && fore != 0)
			{
				side |= EdgeMap.SIDES[i];
			}
		}

		// Each state owns a block of 28 indices. For example, state 2 with EDGES[side] = 10 gives
		// 10 + 28 = 38.
		ushort val = (ushort)(EdgeMap.EDGES[side] + (28 * (self - 1)));

		if(EdgeMap.EDGES[side] == 4)
		{
			// Next returns 0, 1 or 2, so a base index of 4 in state 1 becomes 4, 11 or 18.
			int rand = random.Next(0, 3);
			ushort mult = (ushort)(rand * 7);

			val += mult;
		}

		this.data[y, x] = val;
	}

	protected override void OnPostDrawStack (int index, BetterList<TileRender> stack)
	{
		if(this.effects[index].material != null && stack.size != 0)
		{
			GL.Begin(GL.QUADS);
			this.effects[index].material.SetPass(0);

			for(int i = 0; i < stack.size; i++)
			{
				TileRender tr = stack.buffer[i];

				int x = tr.x;
				int y = tr.y;

				if(this.SkipTile(x, y))
				{
					continue;
				}

				// The frame cycles from 0 to 5 at six frames per second, phase-shifted by x*y. For
				// example, tile (2,3) at time 0 gives 36, which wraps to 0.
				this.effects[index].drawTile((float)x, (float)y, (int)Mathf.Repeat((Time.time + (x * y)) * 6, 6), 32, 32, false, false);
			}

			GL.End();
		}
	}

	public override bool SkipTile (int x, int y)
	{
		if(x >= width || x < 0 || y >= height || y < 0)
			return true;

		if(world.GetDisabled(x, y))
			return true;

		// Tiles with empty foreground, or with a foreground index where index % 7 == 4, get no
		// state drawn.
		if(map.foregroundData[y, x] == 0 || map.foregroundData[y, x] % 7 == 4)
			return true;

		return data[y, x] == 0;
	}

	public override int GetEdge (int x, int y)
	{
		return this.data[y, x];
	}

	/// <summary>
	/// State tiles never draw overlays or take biome tint.
	/// </summary>
	public override bool DrawOverlay (int x, int y, int nx, int ny)
	{
		return false;
	}

	public override bool allowBiomeColor (int x, int y)
	{
		return false;
	}
}
