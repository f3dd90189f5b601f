/// <summary>
/// Struct giving a loot GUID, a cost, and whether duplicates are allowed.
/// </summary>
public struct LootEntry
{
	public string lootGUID;

	public int cost;

	public bool allowDuplicates;
}
