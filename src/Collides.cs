/// <summary>
/// Values 0, 1, 2, 4 and 8 give every member except Never its own bit, though no Flags attribute is
/// set.
/// </summary>
public enum Collides
{
	Never,
	Lite,
	Passive,
	Active = 4,
	Fixed = 8
}
