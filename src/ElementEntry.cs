/// <summary>
/// Struct that nests, since children holds further ElementEntry values, so entries form a tree with
/// class, id, style, content and custom data.
/// </summary>
public struct ElementEntry
{
	public string className;

	public string idName;

	public string customStyle;

	public string content;

	public ElementEntry[] children;

	public object customData;
}
