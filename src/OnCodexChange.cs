/// <summary>
/// Callback receiving lore data and a page number.
/// </summary>
public delegate void OnCodexChange(LoreData data, int page);
