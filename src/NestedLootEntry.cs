/// <summary>
/// Struct giving a loot GUID, a float chance, a quantity, and whether it names a table.
/// </summary>
public struct NestedLootEntry
{
	public string lootGUID;

	public float chance;

	public int quantity;

	public bool isTable;
}
