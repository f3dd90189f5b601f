/// <summary>
/// Predicate that accepts or rejects an integer tile position.
/// </summary>
public delegate bool OnValidatePoint(int tileX, int tileY);
