/// <summary>
/// Callback receiving whether the game ended in success.
/// </summary>
public delegate void OnGameComplete(bool success);
