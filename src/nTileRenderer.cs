/*
 * Each sheet has its own vertex, colour, UV, UV2 and triangle lists. CalculateTile appends to
 * these lists, and Draw turns them into a reused Mesh that is drawn at once with the sheet's
 * material. Subclasses steer the output through virtual hooks: cells to skip, edge values, tint
 * and alpha, overlays, and callbacks per solid tile, per sheet and after all sheets. The images,
 * meshes and five terrain list arrays must be given one entry per sheet from outside this class;
 * Reset sizes only stacks.
 */
using UnityEngine;

/// <summary>
/// Base of the tile layers: turns each layer's tile data (edge-indexed cells of 28-cell sheets, one sheet per tile kind)
/// into one batched mesh per sheet each frame (Reset, CalculateTile for each visible tile, Draw)
/// </summary>
public class nTileRenderer
{
    const int CELLS = 28;

    public EdgeMap map;
    public EdgeWorld world;
    /// <summary>
    /// Read as data[y, x]: 0 is no tile, and any other value is 1 plus sheet times 28 plus cell.
    /// </summary>
    public ushort[,] data;
    public bool[,] overlay;
    public int width;
    public int height;
    public int tileSize;
    public string spriteSheet;
    public Color color = Color.white;
    public System.Random random = new System.Random();

    /// <summary>
    /// This array sets the sheet count: Reset and Draw walk this many sheets, so meshes and each
    /// terrain list array need at least as many entries.
    /// </summary>
    public Image[] images = new Image[0];
    public Mesh[] meshes = new Mesh[0];
    public BetterList<Vector3>[] terrainVerts;
    public BetterList<Color32>[] terrainColors;
    public BetterList<Vector2>[] terrainUVs;
    public BetterList<Vector2>[] terrainUV2s;
    public BetterList<int>[] terrainTriangles;

    /// <summary>
    /// Holds this frame's tiles per sheet, which are handed to OnPostDrawStack; Reset rebuilds the
    /// array only when the sheet count changes.
    /// </summary>
    BetterList<TileRender>[] stacks = new BetterList<TileRender>[0];
    bool overlays;

    public nTileRenderer(EdgeMap map, string spriteSheet, int tileSize, EdgeWorld world, ushort[,] data, int width, int height)
    {
        this.map = map;
        this.spriteSheet = spriteSheet;
        this.tileSize = tileSize;
        this.world = world;
        this.data = data;
        this.width = width;
        this.height = height;
        overlay = new bool[height, width];
    }

    public virtual void updateTile(int x, int y) { }

    public virtual void updateEdge(int x, int y) { }

    public virtual bool SkipTile(int x, int y) { return false; }

    public virtual int GetEdge(int x, int y)
    {
        // Cells outside the grid read as 0, so they count as empty, and neighbour lookups at the
        // border need no separate check.
        if (x >= width || x < 0 || y >= height || y < 0)
            return 0;
        return data[y, x];
    }

    public virtual bool NeedOverlay(int x, int y) { return false; }

    public virtual bool DrawOverlay(int x, int y, int nx, int ny) { return false; }

    public virtual bool allowBiomeColor(int x, int y) { return false; }

    public virtual float getTileAlpha(int x, int y) { return 1f; }

    protected virtual Color getBiomeColor(int x, int y)
    {
        return color * BiomeMapping.biomeColors[(int)world.GetBiome(x, y)];
    }

    protected virtual void OnDrawTile(ushort tileIndex, ushort stackIndex, ushort x, ushort y) { }

    protected virtual void OnPostDrawStack(int index, BetterList<TileRender> stack) { }

    protected virtual void OnPostDrawAll() { }

    public float GetFudgeValue()
    {
        return gc.system != null ? gc.system.tileFudge : 0f;
    }

    public void Reset(bool overlays)
    {
        this.overlays = overlays;
        // Until Reset has run once after images is set, stacks is shorter than images, and
        // CalculateTile throws when it indexes stacks.
        if (stacks.Length != images.Length)
        {
            stacks = new BetterList<TileRender>[images.Length];
            for (int i = 0; i < stacks.Length; i++)
                stacks[i] = new BetterList<TileRender>();
        }
        for (int i = 0; i < images.Length; i++)
        {
            terrainVerts[i].Clear();
            terrainColors[i].Clear();
            terrainUVs[i].Clear();
            terrainUV2s[i].Clear();
            terrainTriangles[i].Clear();
            stacks[i].Clear();
        }
    }

    /// <summary>
    /// Adds the tile at x,y (and its overlays onto lower neighbours) to its sheet's batch; false when the layer has no tile there
    /// </summary>
    public bool CalculateTile(int x, int y, bool solid)
    {
        if (SkipTile(x, y))
            return false;
        int edge = GetEdge(x, y);
        if (edge == 0)
            return false;

        // For example, edge 30 gives sheet 29 / 28 = 1 and cell 29 % 28 = 1, while edge 28 gives
        // sheet 0 and cell 27.
        int stack = (edge - 1) / CELLS;
        int cell = (edge - 1) % CELLS;
        if (stack >= images.Length)
            return false;

        Color tint = allowBiomeColor(x, y) ? getBiomeColor(x, y) : color;
        tint.a *= getTileAlpha(x, y);
        AddQuad(stack, cell, x, y, tint);
        stacks[stack].Add(new TileRender() { tileIndex = (ushort)cell, x = (ushort)x, y = (ushort)y });
        if (solid)
            OnDrawTile((ushort)cell, (ushort)stack, (ushort)x, (ushort)y);

        if (overlays && NeedOverlay(x, y))
        {
            for (int side = 0; side < 4; side++)
            {
                // Side 0 is the cell at y - 1, side 1 at x + 1, side 2 at y + 1 and side 3 at x -
                // 1; each overlay quad lands on that neighbour's cell but uses this tile's sheet
                // and tint.
                int nx = x + (side == 1 ? 1 : side == 3 ? -1 : 0);
                int ny = y + (side == 0 ? -1 : side == 2 ? 1 : 0);
                if (DrawOverlay(x, y, nx, ny))
                    AddQuad(stack, EdgeMap.OVERLAY[EdgeMap.SIDES[side]] - 1, nx, ny, tint);
            }
        }
        return true;
    }

    void AddQuad(int stack, int cell, int x, int y, Color32 tint)
    {
        BetterList<Vector3> verts = terrainVerts[stack];
        // This assumes drawTile appends the quad's four corners starting at index first. When it
        // appends none, nothing else is added, so colours, UV2s and triangles stay in step with
        // the vertices.
        int first = verts.size;
        images[stack].drawTile(verts, terrainUVs[stack], x, y, cell, tileSize, tileSize, false, false, GetFudgeValue());
        if (verts.size == first)
            return;

        for (int i = 0; i < 4; i++)
            terrainColors[stack].Add(tint);
        terrainUV2s[stack].Add(new Vector2(0, 0));
        terrainUV2s[stack].Add(new Vector2(1, 0));
        terrainUV2s[stack].Add(new Vector2(1, 1));
        terrainUV2s[stack].Add(new Vector2(0, 1));
        // Two triangles, with corners 0-2-1 and 0-3-2, split the quad along the diagonal from
        // corner 0 to corner 2.
        terrainTriangles[stack].Add(first);
        terrainTriangles[stack].Add(first + 2);
        terrainTriangles[stack].Add(first + 1);
        terrainTriangles[stack].Add(first);
        terrainTriangles[stack].Add(first + 3);
        terrainTriangles[stack].Add(first + 2);
    }

    static T[] ToArray<T>(BetterList<T> list)
    {
        // BetterList's buffer can be longer than size, so only the first size items are copied.
        T[] array = new T[list.size];
        System.Array.Copy(list.buffer, array, list.size);
        return array;
    }

    public void Draw()
    {
        for (int i = 0; i < images.Length && i < stacks.Length; i++)
        {
            if (terrainVerts[i].size != 0 && images[i].material != null)
            {
                if (meshes[i] == null)
                    meshes[i] = new Mesh();
                Mesh mesh = meshes[i];
                // Clearing first drops the old triangles, so they cannot point past a new, shorter
                // vertex array while the new data is assigned.
                mesh.Clear();
                mesh.vertices = ToArray(terrainVerts[i]);
                mesh.uv = ToArray(terrainUVs[i]);
                mesh.uv2 = ToArray(terrainUV2s[i]);
                mesh.colors32 = ToArray(terrainColors[i]);
                mesh.triangles = ToArray(terrainTriangles[i]);
                // DrawMeshNow draws at once with the pass that SetPass made current, so Draw must
                // run where Unity allows immediate drawing.
                images[i].material.SetPass(0);
                Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
            }
            OnPostDrawStack(i, stacks[i]);
        }
        OnPostDrawAll();
    }
}
