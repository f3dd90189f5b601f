/// <summary>
/// Struct holding a kit's GUID, an icon string, a cooldown float and a keybind string.
/// </summary>
public struct KitUIInfo
{
	public string guid;

	public string icon;

	public float cooldown;

	public string keybind;
}
