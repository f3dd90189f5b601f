/// <summary>
/// Connection modes: None, SinglePlayer, Client and Server, numbered from 0 to 3.
/// </summary>
public enum ConnectionType
{
	None,
	SinglePlayer,
	Client,
	Server
}
