/// <summary>
/// Callback receiving a tile change, its layer flag, and ushort tile coordinates.
/// </summary>
public delegate void OnTileChangeEvent(TileChangeEvent evt, bool foreground, ushort x, ushort y);
