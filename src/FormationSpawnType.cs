/// <summary>
/// Spawn placements with Undefined at 3, before Count, which equals 4.
/// </summary>
public enum FormationSpawnType
{
	Inside,
	Outside,
	InsideAndOutside,
	Undefined,
	Count
}
