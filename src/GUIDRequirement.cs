/// <summary>
/// Struct pairing a GUID string with a required count.
/// </summary>
public struct GUIDRequirement
{
	public string guid;

	public int count;
}
