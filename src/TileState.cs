//============================================
// tile state
//============================================
public enum TileState : byte
{
    /// <summary>
    /// None is 0; Count, last, equals 10, the number of members before it.
    /// </summary>
    None,
    Coral,
    Ice,
    Snow,
    DeadGrass,
    Irradated,
    Scorched,
    Grass,
    Barnacle,
    JellyGoo,

    // -------------------------
    Count
}
