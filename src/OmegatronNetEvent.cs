/// <summary>
/// Two net events: ScreenShake (0) and SlamDamage (1).
/// </summary>
public enum OmegatronNetEvent
{
	ScreenShake,
	SlamDamage
}
