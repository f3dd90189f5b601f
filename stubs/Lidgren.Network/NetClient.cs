// Replacement for the Lidgren.Network library (NetClient: one TCP connection to a server, opened by Connect).
namespace Lidgren.Network
{
	public class NetClient : NetPeer
	{
		NetConnection server;

		public NetClient(NetPeerConfiguration config) : base(config) { }

		public NetConnectionStatus ConnectionStatus { get { return server != null ? server.Status : NetConnectionStatus.Disconnected; } }

		public NetConnection Connect(string host, int port)
		{
			server = new NetConnection(this, null);
			server.Open(host, port);
			return server;
		}

		public NetSendResult SendMessage(NetBuffer msg, NetDeliveryMethod method, int sequenceChannel)
		{
			return SendMessage(msg, server, method, sequenceChannel);
		}

		public void Disconnect(string bye)
		{
			server?.Disconnect(bye);
		}
	}
}
