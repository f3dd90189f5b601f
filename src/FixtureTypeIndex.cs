/// <summary>
/// Sequential indices from 0 to 5 with Count equal to 6; Right comes before Left here, while
/// FixtureType gives Left the lower bit.
/// </summary>
public enum FixtureTypeIndex
{
	None = 0,
	Floor = 1,
	Ceiling = 2,
	Background = 3,
	Right = 4,
	Left = 5,
	Count = 6
}
