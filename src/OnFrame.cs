/// <summary>
/// Callback receiving a frame index.
/// </summary>
public delegate void OnFrame(int index);
