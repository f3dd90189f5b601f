// Replacement for the Lidgren.Network library (NetServer: accepts TCP connections on 127.0.0.1 at the configured port).
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	public class NetServer : NetPeer
	{
		TcpListener listener;

		public NetServer(NetPeerConfiguration config) : base(config) { }

		public override void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, config.Port);
			listener.Start();
			base.Start();
			new Thread(() => {
				try { while (true) new NetConnection(this, listener.AcceptTcpClient()).Run(); }
				catch (System.Exception) { }
			}) { IsBackground = true }.Start();
		}

		public override void Shutdown(string bye)
		{
			listener?.Stop();
			base.Shutdown(bye);
		}
	}
}
