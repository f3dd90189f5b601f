//============================================
// tile info
//============================================
public enum TileInfo : byte
{
	/// <summary>
	/// Single-bit values, so Foreground | Background | Placeable combines to 0xB.
	/// </summary>
	None = 0x0,
	Foreground = 0x1,
	Background = 0x2,
	State = 0x4,
	Placeable = 0x8,
	WasTileUnaffected = 0x10,
	MascotIconAdjacent = 0x20
}
