/// <summary>
/// Struct naming a check and comparing it, by CheckType, against a float value.
/// </summary>
public struct CustomWorldCheck
{
	public string checkName;

	public CheckType checkType;

	public float checkValue;
}
