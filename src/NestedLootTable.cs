/// <summary>
/// Struct pairing a table GUID with a quantity.
/// </summary>
public struct NestedLootTable
{
	public string tableGUID;

	public int quantity;
}
