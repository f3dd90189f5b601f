/// <summary>
/// Seven event codes, from BuildUpFX (0) to Dead (6).
/// </summary>
public enum DJPenEvent
{
	BuildUpFX,
	AttackFX,
	StartGlowTimer,
	BlueShield,
	OrangeShield,
	RedShield,
	Dead
}
