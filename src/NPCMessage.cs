/// <summary>
/// Values start at 200, so they do not overlap BaseCreatureMessage's values 0 to 7.
/// </summary>
public enum NPCMessage
{
	SetFlag = 200,
	Projectile = 201,
	TeleportIn = 202,
	TeleportOut = 203,
	Visible = 204,
	Invisible = 205,
	ChatInternal = 206,
	FireBeam = 207
}
