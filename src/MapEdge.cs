// edge index of a map tile (foregroundData % 7); StateLayer skips 4 too
public enum MapEdge : byte
{
	/// <summary>
	/// For non-negative data, % 7 gives 0 to 6; 4 is the value meaning no edge.
	/// </summary>
	None = 4
}
