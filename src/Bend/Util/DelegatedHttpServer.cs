using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Bend.Util
{
	// listens on 127.0.0.1:port and serves each connection on its own thread through the two handlers
	public class DelegatedHttpServer
	{
		protected int port;
		public TcpListener listener;
		public bool is_active = true;
		public Thread activeThread;

		public OnGETRequest onHandleGETRequest;
		public OnPOSTRequest onHandlePOSTRequest;

		public DelegatedHttpServer(int port)
		{
			this.port = port;
		}

		public void listen()
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			while (is_active)
			{
				TcpClient s;
				try
				{
					s = listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					break; // the listener was stopped
				}
				HttpProcessor processor = new HttpProcessor(s, this);
				activeThread = new Thread(new ThreadStart(processor.process));
				activeThread.IsBackground = true;
				activeThread.Start();
			}
			listener.Stop();
		}
	}
}
