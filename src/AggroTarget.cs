public struct AggroTarget
{
    public IAggroTarget target;
    public float hate;
}

public enum AlternateWorldType
{
    System = 0,//Essentially a hardcoded system.
    Static,     //Static Instances, system worlds.
    Saved,      // CUstom Seed Instances
    Temp,       // Temp Instances
    DungeonRoom,//Special temp instances.
    /// <summary>
    /// Count gives the number of world types; it is not a type itself.
    /// </summary>
    Count,
}
