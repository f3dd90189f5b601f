/// <summary>
/// Callback receiving the changed attribute along with its old and new float values.
/// </summary>
public delegate void OnAttributeChange(PlayerAttribute changedAttribute, float oldValue, float newValue);
