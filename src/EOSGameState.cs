/// <summary>
/// Byte-backed connection stages that run in order from Disconnected (0) to Ready (3).
/// </summary>
public enum EOSGameState : byte
{
	Disconnected,
	Hail,
	Setup,
	Ready
}
