/// <summary>
/// Inventory kinds from Normal (0) to LocalInventory (9).
/// </summary>
public enum InventoryType
{
	Normal,
	Sack,
	Toolbar,
	NoSwapNoMerge,
	Craft,
	RefineInput,
	RefineOutput,
	Gear,
	Chest,
	LocalInventory
}
