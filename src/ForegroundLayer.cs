/*
 * Builds edge-tile indices for the foreground terrain layer. The constructor allocates an image
 * and mesh buffers per visible tile type, plus a disabled-tile image. updateTile re-edges the
 * changed tile and its four neighbours. updateEdge turns neighbour occupancy into a side mask,
 * maps it to an index stored in data, and sets overlay where a neighbour holds a different
 * foreground. Disabled tiles are drawn at 0.3 alpha; OnDrawTile collects them, and OnPostDrawAll
 * draws the disabled image over them and then clears the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForegroundLayer: SolidTileLayer
{
    private Image disabledTile;

    public ForegroundLayer(EdgeMap map, string spriteSheet, int tileSize, EdgeWorld world, ushort[,] data, int width, int height) : base(map, spriteSheet, tileSize, world, data, width, height)
    {
        // The loop fills every array up to images.Length, so visibleIndexs must be at least as
        // long as visibleTiles or the UV, triangle or mesh arrays overflow.
        images = new Image[TileRules.visibleTiles.Length];
		terrainVerts = new BetterList<Vector3>[TileRules.visibleTiles.Length];
		terrainColors = new BetterList<Color32>[TileRules.visibleTiles.Length];
		terrainUVs = new BetterList<Vector2>[TileRules.visibleIndexs.Length];
		terrainUV2s = new BetterList<Vector2>[TileRules.visibleIndexs.Length];
		terrainTriangles = new BetterList<int>[TileRules.visibleIndexs.Length];
 
        meshes = new Mesh[TileRules.visibleIndexs.Length];
 
        for (int i = 0; i < images.Length; i++)
        {
			terrainVerts[i] = new BetterList<Vector3>();
			terrainColors[i] = new BetterList<Color32>();
			terrainUVs[i] = new BetterList<Vector2>();
			terrainUV2s[i] = new BetterList<Vector2>();
        	terrainTriangles[i] = new BetterList<int>();
			
        	string textureName = "TextureAtlas/" + spriteSheet + "/" + TileRules.visibleTiles[i].ToString();
            images[i] = new Image(textureName, "Diffuse");
        }

        disabledTile = new Image("Editor/Disabled");
    }

    /// <summary>
    /// Reused scratch array in the order (x,y-1), (x+1,y), (x,y+1), (x-1,y). updateEdge uses the
    /// same order with EdgeMap.SIDES.
    /// </summary>
    private Point[] uNeigh = new Point[4];

    public override void updateTile(int x, int y)
    {
        base.updateTile(x, y);

        uNeigh[0].x = x;
        uNeigh[0].y = y - 1;

        uNeigh[1].x = x + 1;
        uNeigh[1].y = y;

        uNeigh[2].x = x;
        uNeigh[2].y = y + 1;

        uNeigh[3].x = x - 1;
        uNeigh[3].y = y;

        for (int i = 0; i < 4; i++)
        {
            int q = 0;
            // An out-of-range neighbour keeps q at 0, so it is not re-edged.
            if (uNeigh[i].y >= 0 && uNeigh[i].y < height && uNeigh[i].x >= 0 && uNeigh[i].x < width)
            {
                if (uNeigh[i].x >= width || uNeigh[i].x < 0 || uNeigh[i].y >= height || uNeigh[i].y < 0)
                    continue;

                q = (byte)world.GetForeground(uNeigh[i].x, uNeigh[i].y);
            }

            // Empty and platform neighbours are skipped.
            if (q != 0 && !world.IsPlatform(uNeigh[i].x, uNeigh[i].y))
                updateEdge(uNeigh[i].x, uNeigh[i].y);
        }

        /** 
            * For some reason, the neighbors update is broken sometimes when they 
            * appear connect to the newly placed tile. I don't know why, but it 
            * also doesn't cause any issues to add a quick extra update here.
                */

        int q2 = (byte)world.GetForeground(x, y);

        // An emptied cell has its data reset to 0, so no old edge index remains.
        if (q2 != 0)
            updateEdge(x, y);
        else
            data[y, x] = 0;
    }

    private Point[] eNeigh = new Point[4];

    public override void updateEdge(int x, int y)
    {
        // Returns early for platforms, leaving their data entry as it was.
        if (world.IsPlatform(x, y))
            return;
        
        int tile = (byte)world.GetForeground(x, y);
        int edge = 0;
        eNeigh[0].x = x;
        eNeigh[0].y = y - 1;

        eNeigh[1].x = x + 1;
        eNeigh[1].y = y;

        eNeigh[2].x = x;
        eNeigh[2].y = y + 1;

        eNeigh[3].x = x - 1;
        eNeigh[3].y = y;

        // This check comes after the neighbour setup but before any access to data or overlay.
        if (x < 0 || x >= width || y < 0 || y >= height)
            return;

        bool newOverlay = false;

        for (int i = 0; i < 4; i++)
        {
            int q = 0;
            int tile2 = 0;
            if (eNeigh[i].y >= 0 && eNeigh[i].y < height && eNeigh[i].x >= 0 && eNeigh[i].x < width)
            {
                if (eNeigh[i].x >= width || eNeigh[i].x < 0 || eNeigh[i].y >= height || eNeigh[i].y < 0)
                {
                    continue;
                }
                q = (byte)world.GetForeground(eNeigh[i].x, eNeigh[i].y);
                tile2 = (byte)world.GetBackground(eNeigh[i].x, eNeigh[i].y);
            }
            // Overlay is set when any in-range neighbour is non-empty and of a different
            // foreground type.
            if (q != 0 && q != tile)
                newOverlay = true;

            // A side counts as connected when the neighbour is non-empty, not disabled, not
            // terrain value 37, 45 or 62, and not a platform; its SIDES bit is then OR'd into the
            // mask.
            if (q != 0 && !world.GetDisabled(eNeigh[i].x, eNeigh[i].y) && q != 37 && q != 45 && q != 62 && !TileRules.IsPlatform((TerrainType)(byte)q))
                edge |= EdgeMap.SIDES[i];
        }

        overlay[y, x] = newOverlay;

        if (tile != 0)
        {
            // The index is the edge variant plus 28 for each visible tile type before this one.
            // Visible indexes are 1-based here, so visibleIndexs[tile]=3 with EDGES[edge]=5 gives
            // 5 + 56 = 61.
            ushort index = (ushort)(EdgeMap.EDGES[edge] + 28 * (TileRules.visibleIndexs[tile] - 1));

            if(EGame.i != null)
            {
                // Edge variants 2 and 4 add 0, 7, 14 or 21, picked from time plus x*y mod 4. With
                // Time 10 at x=3, y=3, 19 mod 4 is 3, so 21 is added. The pick depends on when
                // updateEdge runs.
                if(EdgeMap.EDGES[edge] == 4 || EdgeMap.EDGES[edge] == 2)
                {
                    int offset = (int)Mathf.Repeat((float)gc.system.Time + ((x * y)), 4);
		            ushort addIndex = (ushort)(offset * 7);
		            index += addIndex;
                }
            }

            data[y, x] = index;
        }
        else
            data[y, x] = 0;
    }
    /// <summary>
    /// Off-map cells report edge 0.
    /// </summary>
    public override int GetEdge(int x, int y)
    {
        if (x >= width || x < 0 || y >= height || y < 0)
            return 0;
        return data[y, x];
    }

    public override bool NeedOverlay(int x, int y)
    {
        if (x >= width || x < 0 || y >= height || y < 0)
            return false;

        return overlay[y, x];
    }

    /// <summary>
    /// Platform cells are not drawn by this layer.
    /// </summary>
    public override bool SkipTile(int x, int y)
    {
        return world.IsPlatform(x, y);
    }

    /// <summary>
    /// Only Dirt, Rock, Mud and Clay take the biome tint.
    /// </summary>
    public override bool allowBiomeColor(int x, int y)
    {
        TerrainType terrain = (TerrainType)world.GetForeground(x, y);
        switch (terrain)
        {
            case TerrainType.Dirt:
            case TerrainType.Rock:
            case TerrainType.Mud:
            case TerrainType.Clay:
                return true;
        }

        return false;
    }

    protected override Color getBiomeColor(int x, int y)
    {
        Color col = base.getBiomeColor(x, y);

        return col;
    }

    public override float getTileAlpha(int x, int y)
    {
        // Disabled cells render at 30% alpha.
        if (world.GetDisabled(x, y))
            return 0.3f;

        return 1;
    }

    public override bool DrawOverlay(int x, int y, int nx, int ny)
    {
        if (x >= width || x < 0 || y >= height || y < 0)
            return false;

        if (nx >= width || nx < 0 || ny >= height || ny < 0)
            return false;

        // A neighbour's overlay draws onto this cell only when the neighbour's foreground byte is
        // non-zero and lower and this cell is not Empty. A 3 next to a 5 draws onto the 5, not the
        // other way round, so only one tile of each pair draws.
        return (byte)world.getTerrain()[ny, nx].foreground < (byte)world.getTerrain()[y, x].foreground &&
            (byte)world.getTerrain()[ny, nx].foreground != 0 && world.getTerrain()[y, x].foreground != TerrainType.Empty;
    }

    //Regular List is broken
    BetterList<TileRender> disableTiles = new BetterList<TileRender>();

    protected override void OnDrawTile(ushort tileIndex, ushort stackIndex, ushort x, ushort y)
    {
        if (world.GetDisabled(x, y))
        {
            // Disabled positions are recorded before the normal draw and drawn over again in
            // OnPostDrawAll.
            disableTiles.Add(new TileRender { x = x, y = y, tileIndex = tileIndex });
        }

        base.OnDrawTile(tileIndex, stackIndex, x, y);
    }

    protected override void OnPostDrawAll()
    {
        base.OnPostDrawAll();

        if (disableTiles.size != 0)
        {
            if (disabledTile.material != null)
            {
                // All disabled tiles are drawn in one GL quad batch using the disabled material's
                // first pass.
                GL.Begin(GL.QUADS);
                GL.Color(Color.white);
                disabledTile.material.SetPass(0);
                for (int i = 0; i < disableTiles.size; i++)
                {
                    TileRender render = disableTiles.buffer[i];

                    int x = render.x;
                    int y = render.y;

                    disabledTile.draw(x, y, 0, 0, 1f);
                }
                GL.End();
            }
        }

        // The list is cleared every frame, even when the material is null, so it cannot grow
        // across frames.
        disableTiles.Clear();

    }
}
