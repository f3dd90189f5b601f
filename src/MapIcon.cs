/// <summary>
/// Struct with a float x,y position, a color name, and a remove flag.
/// </summary>
public struct MapIcon
{
	public float x;

	public float y;

	public string colorName;

	public bool remove;
}
