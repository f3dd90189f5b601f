/// <summary>
/// Callback receiving a camera draw name as a string.
/// </summary>
public delegate void OnCameraDraw(string name);
