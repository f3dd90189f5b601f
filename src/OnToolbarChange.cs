/// <summary>
/// Callback receiving a toolbar and the changed slot.
/// </summary>
public delegate void OnToolbarChange(Toolbar toolbar, int slot);
