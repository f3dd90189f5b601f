/// <summary>
/// Byte-backed locked message kinds: Chest (0) and Vehicle (1).
/// </summary>
public enum LockedMessages : byte
{
	Chest,
	Vehicle
}
