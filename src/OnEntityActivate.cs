/// <summary>
/// Callback receiving the PlayerEntity that activated.
/// </summary>
public delegate void OnEntityActivate(PlayerEntity activator);
