//============================================
// tile change event
//============================================
public enum TileChangeEvent : byte
{
	/// <summary>
	/// Byte-backed; Fill is 0, Dig is 1.
	/// </summary>
	Fill,
	Dig
}
