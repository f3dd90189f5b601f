// Replacement for the Lidgren.Network library (NetOutgoingMessage: a buffer the game fills and sends).
namespace Lidgren.Network
{
	public class NetOutgoingMessage : NetBuffer
	{
		internal NetOutgoingMessage(int capacity) : base(capacity) { }
	}
}
