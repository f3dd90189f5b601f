// the first byte of a deployable's messages: 3 = deployables messages, 4~255 deployable types specific messages
public enum DeployableMsgType : byte
{
	BehaviourMsg = 3,
	/// <summary>
	/// BreakTileMsg takes 4, the first value of the type-specific range.
	/// </summary>
	BreakTileMsg = 4
}
