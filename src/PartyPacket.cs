/// <summary>
/// Three party packet kinds with implicit values Add = 0, Remove = 1 and Leader = 2.
/// </summary>
public enum PartyPacket
{
	Add,
	Remove,
	Leader
}
