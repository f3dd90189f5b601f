/// <summary>
/// Pairs an attribute name string with an integer value.
/// </summary>
public struct RefineAttribute
{
	public string attributeName;
	public int attributeValue;
}
