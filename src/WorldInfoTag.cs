/// <summary>
/// World tags with explicit values 0 to 6, unchanged if members are reordered.
/// </summary>
public enum WorldInfoTag
{
	PlanetoidTop = 0,
	PlanetoidMiddle = 1,
	PlanetoidBottom = 2,
	PlanetoidCenter = 3,
	Asteroid = 4,
	Cave = 5,
	Start = 6,
}
