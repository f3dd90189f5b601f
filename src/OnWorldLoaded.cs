/// <summary>
/// Callback receiving the loaded world and whether loading succeeded.
/// </summary>
public delegate void OnWorldLoaded(World world, bool successful);
