/*
 * Turns the world's background terrain ids into per-tile sprite indexes for SolidTileLayer, plus a
 * per-tile flag saying whether an overlay is needed. updateTile runs when a tile changes: it sets
 * the tile's overlay flag and, through updateEdge, recomputes the edge sprite of the tile and of
 * neighbours that have a background. Results go into data and overlay and are read back by GetEdge
 * and NeedOverlay. Background tiles never take biome colouring.
 */
using UnityEngine;

public class BackgroundLayer : SolidTileLayer {

    /// <summary>
    /// Two scratch arrays are needed because updateTile calls updateEdge inside its loop over
    /// uNeigh, and updateEdge rewrites eNeigh; sharing one array would corrupt the outer loop.
    /// Indexes 0 to 3 are y-1, x+1, y+1, x-1.
    /// </summary>
    Point[] uNeigh = new Point[4];
    Point[] eNeigh = new Point[4];

    public BackgroundLayer(EdgeMap map, string spriteSheet, int tileSize, EdgeWorld world, ushort[,] data, int width, int height) : base(map, spriteSheet, tileSize, world, data, width, height) {
        
        // Loads one Image per visible tile type, from "Tilesheets/<sheet>/<type name>".
        this.images = new Image[TileRules.visibleTiles.Length];
        this.terrainVerts = new BetterList<UnityEngine.Vector3>[TileRules.visibleTiles.Length];
        this.terrainColors = new BetterList<UnityEngine.Color32>[TileRules.visibleTiles.Length];
        this.terrainUVs = new BetterList<Vector2>[TileRules.visibleIndexs.Length];
        this.terrainUV2s = new BetterList<Vector2>[TileRules.visibleIndexs.Length];
        this.terrainTriangles = new BetterList<int>[TileRules.visibleIndexs.Length];
        this.meshes = new UnityEngine.Mesh[TileRules.visibleIndexs.Length];
        for (int i = 0; i < this.images.Length; i++) {
            this.terrainVerts[i] = new BetterList<UnityEngine.Vector3>();
            this.terrainColors[i] = new BetterList<UnityEngine.Color32>();
            this.terrainUVs[i] = new BetterList<Vector2>();
            this.terrainUV2s[i] = new BetterList<Vector2>();
            this.terrainTriangles[i] = new BetterList<int>();
            string imgPath = "Tilesheets/" + spriteSheet + "/" + TileRules.visibleTiles[i].ToString();
            this.images[i] = new Image(imgPath);
        }
    }

    public override void updateTile(int x, int y)
    {
        base.updateTile(x, y);
        uNeigh[3].x = x - 1; uNeigh[3].y = y;
        uNeigh[2].x = x; uNeigh[2].y = y + 1;
        uNeigh[1].x = x + 1; uNeigh[1].y = y;
        uNeigh[0].x = x; uNeigh[0].y = y - 1;
        int tid = (int)this.world.GetBackground(x, y);
        bool overlay = false;
        for (int i = 0; i < 4; i++)
        {
            // A neighbour outside the map keeps 0 for both background and foreground.
            int nid = 0;
            int fid = 0;
            if (uNeigh[i].y < 0 || uNeigh[i].y >= this.height || uNeigh[i].x < 0 || uNeigh[i].x >= this.width)
            {
            }
            else if (uNeigh[i].x >= this.width || uNeigh[i].x < 0 || uNeigh[i].y >= this.height || uNeigh[i].y < 0)
            {
            }
            else
            {
                nid = (int) this.world.GetBackground(uNeigh[i].x, uNeigh[i].y);
                fid = (int) this.world.GetForeground(uNeigh[i].x, uNeigh[i].y);
            }

            // The tile needs an overlay when a neighbour's background is an invisible type
            // different from this one, or a neighbour's foreground is not visible.
            if ((!TileRules.IsVisible((TerrainType)nid) && nid != tid) || !TileRules.IsVisible((TerrainType)fid))
            {
                overlay = true;
            }

            // Only neighbours with a background get their edge sprite refreshed, since this tile's
            // change can alter their side mask.
            if (nid != 0)
            {
                this.updateEdge(uNeigh[i].x, uNeigh[i].y);
            }
        }
        this.overlay[y, x] = overlay;
        if (tid != 0)
        {
            this.updateEdge(x, y);
        }
        else
        {
            // An empty background clears the stored sprite index.
            data[y, x] = 0;
        }
    }

    public override void updateEdge(int x, int y)
    {
        int tid = (int)this.world.GetBackground(x, y);

        if (x < 0 || x >= this.width || y < 0 || y >= this.height)
        {
            return;
        }
        if (tid == 0)
        {
            data[y, x] = 0;
            return;
        }
        // Bit mask of the sides that have any background or foreground, built from EdgeMap.SIDES;
        // sides outside the map count as open.
        int edgeindex = 0;
        eNeigh[3].x = x - 1; eNeigh[3].y = y;
        eNeigh[2].x = x; eNeigh[2].y = y + 1;
        eNeigh[1].x = x + 1; eNeigh[1].y = y;
        eNeigh[0].x = x; eNeigh[0].y = y - 1;
        for (int i = 0; i < 4; i++)
        {
            int b = 0;
            int f = 0;
            if (eNeigh[i].y < 0 || eNeigh[i].y >= this.height || eNeigh[i].x < 0 || eNeigh[i].x >= this.width)
            {
            }
            else if (eNeigh[i].x >= this.width || eNeigh[i].x < 0 || eNeigh[i].y >= this.height || eNeigh[i].y < 0)
            {
            }
            else
            {
                b = (int) this.world.GetBackground(eNeigh[i].x, eNeigh[i].y);
                f = (int) this.world.GetForeground(eNeigh[i].x, eNeigh[i].y);
            }
            if (b != 0 || f != 0) {
                edgeindex |= EdgeMap.SIDES[i];
            }


        }

        // Each visible terrain type owns a block of 28 sprite indexes, picked by its visibleIndexs
        // entry minus one, and EDGES maps the mask to an offset inside it. Example: visibleIndexs
        // 2 with offset 4 gives 32.
        ushort imgid = (ushort)(EdgeMap.EDGES[edgeindex] + ((28) * (TileRules.visibleIndexs[tid]-1)));
        // For offset 4 in a running game, one of four variants is added in steps of 7, picked from
        // time plus x*y: time 5 at (3,2) gives 11, which wraps to 3, so 21 is added.
        if (EGame.i != null && EdgeMap.EDGES[edgeindex] == 4) {
            int variant = (int)Mathf.Repeat((float)(gc.system.Time + x * y), 4);
            ushort varOffset = (ushort)(variant * 7);
            imgid += varOffset;
        }
        data[y, x] = imgid;
    }
    /// <summary>
    /// Tiles outside the map are skipped. Under a platform or an invisible foreground the
    /// background is drawn. Otherwise it is skipped when the foreground sprite index modulo 7
    /// equals MapEdge.None and the tile is not disabled.
    /// </summary>
    public override bool SkipTile(int x, int y)
    {
        if (x >= this.width || x < 0 || y >= this.height || y < 0) return true;
        if (TileRules.IsPlatform(world.GetForeground(x, y))) { return false; }
        if (!TileRules.IsVisible(world.GetForeground(x, y))) return false;
        if (this.map.foregroundData[y, x] % 7 == (byte)MapEdge.None && !world.GetDisabled(x, y)) {
            return true;
        }
        return false;
    }
    public override int GetEdge(int x, int y)
    {
        if (x >= this.width || x < 0 || y >= this.height || y < 0)
        {
            return 0;
        }
        return this.data[y, x];
    }
    public override bool NeedOverlay(int x, int y)
    {
        if (x >= this.width || x < 0 || y >= this.height || y < 0) return false;
        return this.overlay[y, x];
    }
    /// <summary>
    /// An overlay spills only from a higher background id onto a strictly lower neighbouring one,
    /// so equal ids never overlay. An empty neighbour whose foreground is empty or
    /// PlaceableCollideA gets none.
    /// </summary>
    public override bool DrawOverlay(int x, int y, int nx, int ny)
    {
        if (x >= this.width || x < 0 || y >= this.height || y < 0) return false;
        if (nx >= this.width || nx < 0 || ny >= this.height || ny < 0) return false;
        if ((byte)world.GetBackground(nx, ny) >= (byte)world.GetBackground(x, y)) return false;
        if ((byte)world.GetBackground(nx, ny) == 0 && ((byte)world.GetForeground(nx, ny) == 0 || world.GetForeground(nx, ny) == TerrainType.PlaceableCollideA)) return false;
        return (byte)world.GetBackground(x, y) != 0 || ((byte)world.GetForeground(x, y) != 0 && world.GetForeground(nx, ny) != TerrainType.PlaceableCollideA);
    }
    public override bool allowBiomeColor(int x, int y)
    {
        return false;
    }
}
