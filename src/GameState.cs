/// <summary>
/// Byte-backed game states from Waiting (0) through WorldReady (4).
/// </summary>
public enum GameState : byte
{
	Waiting,
	Setup,
	ServerReady,
	LoadingWorld,
	WorldReady
}
