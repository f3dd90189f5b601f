/// <summary>
/// Byte-backed packet kinds with Undefined as 0, covering shutdown, connection, subject, observer
/// and event packets.
/// </summary>
public enum NetworkPacketType : byte
{
	Undefined,
	Shutdown,
	Connect,
	Disconnect,
	Subject_Add,
	Subject_Remove,
	Subject_Update,
	Subject_Message,
	Observer_SubjectID,
	Observer_Loading,
	Observer_Ready,
	Event
}
