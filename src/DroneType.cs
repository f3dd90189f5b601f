/// <summary>
/// Drone kinds with None as 0, followed by Repair and Combat.
/// </summary>
public enum DroneType
{
	None,
	Repair,
	Combat
}
