using Lidgren.Network;

public struct NetworkEvent
{
	public NetworkPacketType type;

	public ClientInfo client;

	public NetBuffer message;

	public NetConnection senderConnection;

	public NetDeliveryMethod deliveryMethod;

	public int sequienceID;

	public bool invalidated;
}
