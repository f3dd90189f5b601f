/// <summary>
/// Four kinds: Build 0, Destroy 1, Upgrade 2, TowerMessage 3.
/// </summary>
public enum TowerPacket
{
	Build,
	Destroy,
	Upgrade,

	TowerMessage
}
