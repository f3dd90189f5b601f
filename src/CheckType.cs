/// <summary>
/// Comparison kinds Greater, Less, Equal and NotEqual, used by CustomWorldCheck.checkType.
/// </summary>
public enum CheckType
{
	Greater,
	Less,
	Equal,
	NotEqual
}
