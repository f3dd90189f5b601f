/// <summary>
/// Callback receiving an image path and whether loading succeeded.
/// </summary>
public delegate void OnImageLoaded(string path, bool successful);
