/// <summary>
/// Struct describing an icon: a name, an array of icon strings, size and offset, hue, sat and val,
/// a half-alpha flag, and a count string.
/// </summary>
public struct ItemIconInfo
{
	public string name;

	public string[] icons;

	public int width;

	public int height;

	public int top;

	public int left;

	public float hue;

	public float sat;

	public float val;

	public bool halfAlpha;

	public string count;
}
