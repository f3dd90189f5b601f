/// <summary>
/// Byte-backed damage kinds with True as 0; Count equals 5.
/// </summary>
public enum DamageType : byte
{
	True,
	Kinetic,
	Thermal,
	Toxic,
	Explosive,
	Count
}
