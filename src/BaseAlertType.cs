/// <summary>
/// Alert kinds, with None as 0 followed by Damage, Sensor, Repair and Evac.
/// </summary>
public enum BaseAlertType
{
	None,
	Damage,
	Sensor,
	Repair,
	Evac
}
