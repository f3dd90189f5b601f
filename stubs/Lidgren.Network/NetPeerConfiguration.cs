// Replacement for the Lidgren.Network library (NetPeerConfiguration: the settings a peer starts with).
using System.Collections.Generic;

namespace Lidgren.Network
{
	public class NetPeerConfiguration
	{
		internal readonly string AppIdentifier;
		internal readonly HashSet<NetIncomingMessageType> enabled = new HashSet<NetIncomingMessageType> {
			NetIncomingMessageType.Error, NetIncomingMessageType.StatusChanged, NetIncomingMessageType.Data, NetIncomingMessageType.DebugMessage,
			NetIncomingMessageType.WarningMessage, NetIncomingMessageType.ErrorMessage };

		public int Port;
		public int MaximumConnections = 32;
		public int SendBufferSize = 131071;
		public bool UseMessageRecycling;
		public bool AutoFlushSendQueue = true;
		/// <summary>
		/// Nothing here reads ConnectionTimeout, so a silent link is never timed out, unlike in
		/// Lidgren.
		/// </summary>
		public float ConnectionTimeout = 25f;

		public NetPeerConfiguration(string appIdentifier) { AppIdentifier = appIdentifier; }

		public void EnableMessageType(NetIncomingMessageType type) { lock (enabled) enabled.Add(type); }
		internal bool IsEnabled(NetIncomingMessageType type) { lock (enabled) return enabled.Contains(type); }
	}
}
