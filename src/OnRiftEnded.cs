/// <summary>
/// Callback receiving the rift that ended and whether it was won.
/// </summary>
public delegate void OnRiftEnded(Rift rift, bool win);
