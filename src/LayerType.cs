/// <summary>
/// Layer kinds State, Foreground and Background, numbered 0 to 2.
/// </summary>
public enum LayerType
{
	State,
	Foreground,
	Background
}
