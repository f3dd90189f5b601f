using Lidgren.Network;

/// <summary>
/// Carries the packet type and buffer with sender connection and delivery method.
/// </summary>
public struct NetworkEvent
{
	public NetworkPacketType type;

	public ClientInfo client;

	public NetBuffer message;

	public NetConnection senderConnection;

	public NetDeliveryMethod deliveryMethod;

	public int sequienceID;

	public bool invalidated;

	// the entity message byte that routes a subject message to EoSEntity.OnReceiveMessage
	public const EntityMessage SubjectMessage = EntityMessage.EntityMessage;
}
