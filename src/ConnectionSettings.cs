/// <summary>
/// Struct bundling a connection type, an address string, a port, and an onNetworkEvent callback.
/// </summary>
public struct ConnectionSettings
{
	public ConnectionType connectionType;

	public string ipAddress;

	public int port;

	public onNetworkEvent eventCallback;
}
