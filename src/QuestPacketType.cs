// -------------------------------------------
// quest packets
public enum QuestPacketType
{
	/// <summary>
	/// Implicit values from Goal at 0 to ScriptMessage at 4.
	/// </summary>
	Goal,
	ReplicatedGameEvent,
	ChangeState,
	StateAction,
	ScriptMessage,
}
