/// <summary>
/// Three kinds with implicit values: State 0, Marked 1, FX 2.
/// </summary>
public enum RiftQuestMessage
{
	State,
	Marked,
	FX
}
