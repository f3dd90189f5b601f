// Replacement for the Lidgren.Network library (NetIncomingMessage: data or a status/latency/approval notice, read by the game).
namespace Lidgren.Network
{
	public class NetIncomingMessage : NetBuffer
	{
		public NetIncomingMessageType MessageType { get; internal set; }
		public NetConnection SenderConnection { get; internal set; }

		internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] bytes = null, int bits = 0)
			: base(bytes ?? new byte[16], bits)
		{
			MessageType = type;
			SenderConnection = sender;
		}
	}
}
