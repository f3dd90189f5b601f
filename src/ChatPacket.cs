/// <summary>
/// Two chat packet kinds: Broadcast (0) and Speak (1).
/// </summary>
public enum ChatPacket
{
	Broadcast,
	Speak
}
