/// <summary>
/// Byte-backed message enum whose only value, ClientWorldReady, is 0.
/// </summary>
public enum GameStateMessage : byte
{
	ClientWorldReady
}
