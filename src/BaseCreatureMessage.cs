/// <summary>
/// Message codes with explicit values 0 to 7, where NonInternal is 0.
/// </summary>
public enum BaseCreatureMessage
{
	NonInternal = 0,
	Projectile = 1,
	LightControl = 2,
	PlaySound = 3,
	PlayLoop = 4,
	StopLoop = 5,
	MakeGibs = 6,
	SetFlag = 7
}
