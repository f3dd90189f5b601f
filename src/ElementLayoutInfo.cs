/// <summary>
/// Wraps one ElementEntry array that forms the top level of such a tree.
/// </summary>
public struct ElementLayoutInfo
{
	public ElementEntry[] elements;
}
