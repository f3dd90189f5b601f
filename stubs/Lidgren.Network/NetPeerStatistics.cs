// Replacement for the Lidgren.Network library (NetPeerStatistics: bytes a peer sent and received on its sockets).
namespace Lidgren.Network
{
	public class NetPeerStatistics
	{
		internal int sent, received;
		public int SentBytes { get { return sent; } }
		public int ReceivedBytes { get { return received; } }
	}
}
