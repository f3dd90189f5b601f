//============================================
// spawn rules
//============================================
public enum SpawnRule : byte
{
	/// <summary>
	/// Single-bit values that combine, for example Cave | Night gives 0x28.
	/// </summary>
	None = 0x0,
	Top = 0x1,
	Bottom = 0x2,
	Sky = 0x4,
	Cave = 0x8,
	Day = 0x10,
	Night = 0x20
}
