/// <summary>
/// Callback receiving a learned schematic's GUID string.
/// </summary>
public delegate void OnLearnSchematic(string guid);
