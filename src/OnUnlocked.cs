/// <summary>
/// Callback receiving an unlock type and its text.
/// </summary>
public delegate void OnUnlocked(UnlockType type, string text);
