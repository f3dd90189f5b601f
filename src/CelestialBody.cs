/// <summary>
/// Celestial bodies with NONE as 0; Count equals 10 and includes NONE.
/// </summary>
public enum CelestialBody
{
	NONE,
	DWARF,
	Haumia,
	HINENUI,
	Lonely,
	PUNGA,
	Rongo,
	Ruaukoko,
	SUN,
	TANGAROA,
	Count
}
