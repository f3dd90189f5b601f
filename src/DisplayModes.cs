/// <summary>
/// Display modes Window, FullScreen and Borderless, numbered 0 to 2.
/// </summary>
public enum DisplayModes
{
	Window,
	FullScreen,
	Borderless
}
