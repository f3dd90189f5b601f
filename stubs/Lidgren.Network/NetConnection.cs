// Replacement for the Lidgren.Network library (NetConnection: one TCP link; frames are a kind byte, a bit length and the bits).
using System;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	/// <summary>
	/// Each link is one TCP socket, so every message arrives once and in order whatever delivery
	/// method is asked for, unlike Lidgren, which sends UDP datagrams.
	/// </summary>
	public class NetConnection
	{
		internal const byte HelloFrame = 0, ApproveFrame = 1, ByeFrame = 2, DataFrame = 3, PingFrame = 4, PongFrame = 5;

		readonly NetPeer peer;
		TcpClient tcp;
		NetworkStream stream;
		readonly object sendLock = new object();
		double remoteTimeOffset;

		public object Tag;
		public NetConnectionStatus Status { get; private set; }
		public float AverageRoundtripTime { get; private set; }

		internal NetConnection(NetPeer peer, TcpClient tcp)
		{
			this.peer = peer;
			this.tcp = tcp;
			lock (peer.connections) peer.connections.Add(this);
		}

		public double GetRemoteTime(double localTime) { return localTime + remoteTimeOffset; }

		public void Approve()
		{
			SetStatus(NetConnectionStatus.Connected, "");
			Send(ApproveFrame, new NetBuffer());
		}

		public void Deny(string reason) { Disconnect(reason); }

		public void Disconnect(string reason)
		{
			if (Status == NetConnectionStatus.Disconnected) return;
			NetBuffer bye = new NetBuffer();
			bye.Write(reason);
			Send(ByeFrame, bye);
			try { tcp?.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
			SetStatus(NetConnectionStatus.Disconnected, reason);
		}

		internal void Open(string host, int port)
		{
			Status = NetConnectionStatus.InitiatedConnect;
			new Thread(() => {
				try
				{
					tcp = new TcpClient();
					tcp.Connect(host, port);
				}
				catch (Exception) { Closed("Failed to establish connection - no response from remote host"); return; }
				NetBuffer hello = new NetBuffer();
				hello.Write(peer.config.AppIdentifier);
				Run();
				Send(HelloFrame, hello);
			}) { IsBackground = true }.Start();
		}

		internal void Run()
		{
			tcp.NoDelay = true;
			tcp.SendBufferSize = peer.config.SendBufferSize;
			stream = tcp.GetStream();
			new Thread(Receive) { IsBackground = true }.Start();
		}

		internal bool Send(byte kind, NetBuffer body)
		{
			byte[] head = new byte[5];
			head[0] = kind;
			BitConverter.TryWriteBytes(new Span<byte>(head, 1, 4), body.LengthBits);
			try
			{
				// Frames are written straight to the socket under sendLock, so Send blocks the
				// calling thread, whereas Lidgren queues outgoing messages for its own network
				// thread.
				lock (sendLock)
				{
					stream.Write(head, 0, 5);
					stream.Write(body.data, 0, body.LengthBytes);
				}
			}
			catch (Exception) { return false; }
			Interlocked.Add(ref peer.Statistics.sent, 5 + body.LengthBytes);
			return true;
		}

		internal void Ping()
		{
			NetBuffer ping = new NetBuffer();
			ping.Write(NetTime.Now);
			Send(PingFrame, ping);
		}

		void Receive()
		{
			try
			{
				byte[] head = new byte[5];
				while (true)
				{
					stream.ReadExactly(head, 0, 5);
					int bits = BitConverter.ToInt32(head, 1);
					byte[] bytes = new byte[(bits + 7) >> 3];
					stream.ReadExactly(bytes, 0, bytes.Length);
					Interlocked.Add(ref peer.Statistics.received, 5 + bytes.Length);
					NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.Data, this, bytes, bits);
					switch (head[0])
					{
						case HelloFrame:
							if (msg.ReadString() != peer.config.AppIdentifier) Disconnect("Wrong application identifier!");
							else if (peer.connections.Count > peer.config.MaximumConnections) Disconnect("Server full");
							else if (peer.config.IsEnabled(NetIncomingMessageType.ConnectionApproval))
							{
								Status = NetConnectionStatus.RespondedAwaitingApproval;
								msg.MessageType = NetIncomingMessageType.ConnectionApproval;
								peer.Post(msg);
							}
							else Approve();
							break;
						case ApproveFrame: SetStatus(NetConnectionStatus.Connected, ""); break;
						case ByeFrame: SetStatus(NetConnectionStatus.Disconnected, msg.ReadString()); return;
						case DataFrame: if (Status == NetConnectionStatus.Connected) peer.Post(msg); break;
						case PingFrame:
							NetBuffer pong = new NetBuffer();
							pong.Write(msg.ReadDouble());
							pong.Write(NetTime.Now);
							Send(PongFrame, pong);
							break;
						case PongFrame:
							double now = NetTime.Now, rtt = now - msg.ReadDouble();
							remoteTimeOffset = msg.ReadDouble() + rtt / 2 - now;
							AverageRoundtripTime = AverageRoundtripTime == 0 ? (float)rtt : AverageRoundtripTime * 0.7f + (float)rtt * 0.3f;
							NetIncomingMessage latency = new NetIncomingMessage(NetIncomingMessageType.ConnectionLatencyUpdated, this);
							latency.Write(AverageRoundtripTime);
							peer.Post(latency);
							break;
					}
				}
			}
			catch (Exception) { }
			finally { Closed("Connection lost"); }
		}

		void Closed(string reason)
		{
			SetStatus(NetConnectionStatus.Disconnected, reason);
			tcp?.Dispose();
		}

		void SetStatus(NetConnectionStatus status, string reason)
		{
			lock (sendLock)
			{
				if (Status == status) return;
				Status = status;
			}
			if (status == NetConnectionStatus.Disconnected) lock (peer.connections) peer.connections.Remove(this);
			if (status == NetConnectionStatus.Connected) Ping();
			NetIncomingMessage msg = new NetIncomingMessage(NetIncomingMessageType.StatusChanged, this);
			msg.Write((byte)status);
			msg.Write(reason);
			peer.Post(msg);
		}
	}
}
