/// <summary>
/// Gender requirement, where None (0) means neither Male nor Female is required.
/// </summary>
public enum GenderRequirement
{
	None,
	Male,
	Female
}
