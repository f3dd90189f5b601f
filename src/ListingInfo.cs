/// <summary>
/// Struct holding a listing's name, GUID, tooltip, int seed, description and remaining time.
/// </summary>
public struct ListingInfo
{
	public string name;

	public string guid;

	public ElementLayoutInfo tooltip;

	public int seed;

	public string desc;

	public float timeRemaining;
}
