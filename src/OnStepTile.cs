/// <summary>
/// Per-tile step callback receiving integer tile coordinates.
/// </summary>
public delegate void OnStepTile(int tileX, int tileY);
