/// <summary>
/// Per-placeable step callback that returns nothing.
/// </summary>
public delegate void OnStepPlaceable(Placeable placeable);
