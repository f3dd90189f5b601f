//============================================
// tile mask
//============================================
public enum TileMask : byte
{
	None = 0x0,
	Foreground = 0x1,
	Background = 0x2,
	State = 0x4,
	Formation = 0x8,
	Placeable = 0x10,
	Disabled = 0x20,
	ParticleGas = 0x40,
	/// <summary>
	/// LastTile is 0xff, every bit set, so it overlaps all other values.
	/// </summary>
	LastTile = 0xff
}
