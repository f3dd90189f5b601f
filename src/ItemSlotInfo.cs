/// <summary>
/// Struct pairing an ItemIconInfo with a tooltip layout.
/// </summary>
public struct ItemSlotInfo
{
	public ItemIconInfo icon;

	public ElementLayoutInfo tooltip;
}
