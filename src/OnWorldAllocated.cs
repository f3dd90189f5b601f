/// <summary>
/// Callback receiving an allocated world's ushort ID.
/// </summary>
public delegate void OnWorldAllocated(ushort worldID);
