/// <summary>
/// Callback receiving a change kind, a before copy, and the item after.
/// </summary>
public delegate void OnItemChange(ItemChangeEvent evt, Item beforeCopy, Item after);
