/// <summary>
/// Six packet kinds numbered implicitly, from StageMessage at 0 to Conditional at 5.
/// </summary>
public enum PredefinedEventPacket
{
	StageMessage,

	Stage,
	UpdateState,
	Completed,

	GameEvent,
	Conditional
}
