/// <summary>
/// Byte-backed beam turret messages running from SYNCTARGET (0) to FIREBEAM (3).
/// </summary>
public enum BeamTurretMsg : byte
{
	SYNCTARGET,
	FINDTARGET,
	PRIMEBEAM,
	FIREBEAM
}
