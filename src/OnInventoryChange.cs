/// <summary>
/// Callback receiving the Sack, slot, change kind, a before copy, and the item after.
/// </summary>
public delegate void OnInventoryChange(Sack inventory, int slot, ItemChangeEvent evt, Item beforeCopy, Item after);
