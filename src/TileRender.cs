//============================================
// tile render
//============================================
public struct TileRender
{
    // data
    public ushort tileIndex;
    /// <summary>
    /// x and y are ushort, limited to 0 through 65535.
    /// </summary>
    public ushort x;
    public ushort y;
}
