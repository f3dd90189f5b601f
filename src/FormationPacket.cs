/// <summary>
/// Two formation packet kinds: Damage (0) and Update (1).
/// </summary>
public enum FormationPacket
{
	Damage,
	Update
}
