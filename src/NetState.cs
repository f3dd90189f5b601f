/// <summary>
/// Network states Disconnected, Initialzing, Client and Server, numbered 0 to 3.
/// </summary>
public enum NetState
{
	Disconnected,
	Initialzing,
	Client,
	Server
}
