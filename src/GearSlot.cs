/// <summary>
/// Four gear slots, Back, Helmet, Chest and Legs; Count equals 4.
/// </summary>
public enum GearSlot
{
	Back,
	Helmet,
	Chest,
	Legs,
	Count
}
