/// <summary>
/// Six upgrade categories; Count is last and equals 6, the number of categories.
/// </summary>
public enum PlayerUpgrade
{
	Weapon,
	Armor,
	Engineering,
	Science,
	Hazard,
	Energy,
	Count
}
