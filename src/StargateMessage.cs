/// <summary>
/// Three kinds with implicit values: SetHash 0, Activate 1, Ready 2.
/// </summary>
public enum StargateMessage
{
	SetHash,
	Activate,
	Ready
}
