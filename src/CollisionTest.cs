/// <summary>
/// Callback testing one integer tile position in the foreground or background layer and returning a
/// bool.
/// </summary>
public delegate bool CollisionTest(bool foreground, int x, int y);
