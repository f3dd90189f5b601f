/// <summary>
/// Handler for an entity, an EntityEvent and an object parameter that returns a bool.
/// </summary>
public delegate bool OnEntityEvent(Entity entity, EntityEvent evt, object parameter);
