// Replacement for the Lidgren.Network library (the enums the game reads and switches on).
namespace Lidgren.Network
{
	public enum NetIncomingMessageType { Error, StatusChanged, UnconnectedData, ConnectionApproval, Data, ConnectionLatencyUpdated, VerboseDebugMessage, DebugMessage, WarningMessage, ErrorMessage }
	public enum NetConnectionStatus : byte { None, InitiatedConnect, RespondedAwaitingApproval, Connected, Disconnected }
	public enum NetDeliveryMethod { UnreliableSequenced, ReliableOrdered }
	public enum NetSendResult { FailedNotConnected, Sent }
	public enum NetPeerStatus { NotRunning, Running }
}
