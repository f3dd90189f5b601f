/*
 * An ITerrain view over an in-memory tile grid, used to read and write foreground and background
 * terrain by tile coordinate. The grid is indexed [y, x]. Reads outside width by height return
 * Empty, and writes outside them are ignored. Each write also resets the tile's state to None.
 * Placeable lookups go straight to the placeable layer passed in.
 */
using UnityEngine;

public class GenerationWorld : ITerrain {

    int width;
    int height;
    /// <summary>
    /// Indexed [y, x], row first; for example, tile (x 3, y 5) is terrain[5, 3].
    /// </summary>
    Tile[,] terrain;

    public PlaceableLayerDefine placeableLayer;
    public GenerationWorld(int width, int height, Tile[,] terrain, PlaceableLayerDefine placeableLayer)
    {
        this.width = width;
        this.height = height;
        this.terrain = terrain;
        this.placeableLayer = placeableLayer;
    }

    public TerrainType GetForeground(int x, int y)
    {
        if (x < 0 || x >= width)
            return TerrainType.Empty;
        if (y < 0 || y >= height)
            return TerrainType.Empty;

        // Out-of-range coordinates return Empty rather than throwing, so callers can sample around
        // map edges.
        return terrain[y,x].foreground;
    }

    public TerrainType GetBackground(int x, int y)
    {
        if (x < 0 || x >= width)
            return TerrainType.Empty;
        if (y < 0 || y >= height)
            return TerrainType.Empty;

        return terrain[y, x].background;
    }

    public void SetForeground(int x , int y , TerrainType terrainType, bool batched = false)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        terrain[y, x].foreground = terrainType;
        // Changing the layer resets the tile state to None.
        terrain[y, x].state = TileState.None;
    }

    public void SetBackground(int x, int y, TerrainType terrainType, bool batched = false)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        terrain[y, x].background = terrainType;
        terrain[y, x].state = TileState.None;
    }

    public Placeable GetPlaceable(int x, int y)
    {
        // Passes coordinates through with no bounds check of its own.
        return placeableLayer.GetPlaceable(x, y);
    }
}
