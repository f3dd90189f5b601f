//============================================
// planetoid types
//============================================
public enum PlanetoidFlag
{
	None = 0,
	/// <summary>
	/// Terraformed occupies bit 0, so it is tested with a bitwise AND against a flag value.
	/// </summary>
	Terraformed = 0x00000001,
}
