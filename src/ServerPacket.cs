/// <summary>
/// Byte-sized identifiers for server packets; animation is the only one.
/// </summary>
public enum ServerPacket : byte
{
	ANIMATION
}
