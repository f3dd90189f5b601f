/// <summary>
/// Struct pairing a ushort world ID with its WorldNet.
/// </summary>
public struct NetWorldSystem
{
	public ushort worldID;

	public WorldNet worldNet;
}
