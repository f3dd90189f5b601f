/// <summary>
/// EMPTY is 0 and NONE is 1, so they are distinct values.
/// </summary>
public enum SlopeType
{
	EMPTY,
	NONE,
	LEFT,
	RIGHT,
	MIDDLE
}
