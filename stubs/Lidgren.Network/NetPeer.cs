// Replacement for the Lidgren.Network library (NetPeer: a queue of incoming messages the game polls, and sending over TCP on this machine).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Lidgren.Network
{
	public class NetPeer
	{
		internal readonly NetPeerConfiguration config;
		internal readonly List<NetConnection> connections = new List<NetConnection>();
		internal readonly long uniqueId = Random.Shared.NextInt64();
		readonly ConcurrentQueue<NetIncomingMessage> queue = new ConcurrentQueue<NetIncomingMessage>();
		System.Threading.Timer pingTimer;

		public AutoResetEvent MessageReceivedEvent { get; } = new AutoResetEvent(false);
		public NetPeerStatus Status { get; private set; }
		public NetPeerStatistics Statistics { get; } = new NetPeerStatistics();

		public NetPeer(NetPeerConfiguration config) { this.config = config; }

		public virtual void Start()
		{
			Status = NetPeerStatus.Running;
			pingTimer = new System.Threading.Timer(_ => { foreach (NetConnection c in Live()) if (c.Status == NetConnectionStatus.Connected) c.Ping(); }, null, 4000, 4000);
		}

		public NetIncomingMessage ReadMessage() { return queue.TryDequeue(out NetIncomingMessage msg) ? msg : null; }

		/// <summary>
		/// Recycle is empty here, whereas Lidgren returns messages to its pool when message
		/// recycling is on.
		/// </summary>
		public void Recycle(NetIncomingMessage msg) { }

		public NetOutgoingMessage CreateMessage(int initialCapacity) { return new NetOutgoingMessage(initialCapacity); }

		public NetSendResult SendMessage(NetBuffer msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel)
		{
			// The delivery method and channel are ignored here, so every message goes reliably and
			// in order, while Lidgren may drop unreliable sequenced messages.
			return recipient != null && recipient.Status == NetConnectionStatus.Connected && recipient.Send(NetConnection.DataFrame, msg)
				? NetSendResult.Sent : NetSendResult.FailedNotConnected;
		}

		public NetSendResult SendMessage(NetBuffer msg, List<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
		{
			NetSendResult result = NetSendResult.FailedNotConnected;
			foreach (NetConnection c in recipients)
				if (SendMessage(msg, c, method, sequenceChannel) == NetSendResult.Sent) result = NetSendResult.Sent;
			return result;
		}

		public virtual void Shutdown(string bye)
		{
			foreach (NetConnection c in Live()) c.Disconnect(bye);
			pingTimer?.Dispose();
			Status = NetPeerStatus.NotRunning;
			MessageReceivedEvent.Set();
		}

		internal NetConnection[] Live() { lock (connections) return connections.ToArray(); }

		internal void Post(NetIncomingMessage msg)
		{
			if (!config.IsEnabled(msg.MessageType)) return;
			queue.Enqueue(msg);
			MessageReceivedEvent.Set();
		}
	}
}
