/// <summary>
/// Byte-backed particle kinds; Count is last, so it equals the number of kinds before it, 4.
/// </summary>
public enum ParticleType : byte
{
	None,
	O2,
	Fire,
	Water,

	// ---------------------------
	Count
}
