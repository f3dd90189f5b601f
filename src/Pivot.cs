/// <summary>
/// Holds the name of the desktop game UI layer as a constant.
/// </summary>
public static class Pivot
{
	public const string SCREEN = "GameUILayer-Desktop";
}
