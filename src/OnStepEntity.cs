/// <summary>
/// Per-entity step callback that returns a bool.
/// </summary>
public delegate bool OnStepEntity(Entity entity);
