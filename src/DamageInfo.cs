/// <summary>
/// Damage outcomes None, Crit and Miss, with None as 0.
/// </summary>
public enum DamageInfo
{
	None,
	Crit,
	Miss
}
