/// <summary>
/// Byte-backed message kinds numbered 0 to 4, from TimeUpdate to SecondaryGoal.
/// </summary>
public enum RiftMessage : byte
{
	TimeUpdate,
	PhaseUpdate,
	ShowCircle,
	HideCircle,
	SecondaryGoal
}
