/// <summary>
/// Byte-backed player effect kinds, numbered implicitly from TeleportOut at 0 to RodRespawn at 17.
/// </summary>
public enum PlayerEffect : byte
{
	TeleportOut,
	TeleportIn,

	IncapRecovery,
	DamageWarn,
	EnergyWarn,
	DownEffect,
	FallWarn,

	Typing,
	Admin,

	ShieldCharge,
	ShieldShatter,

	ReceivedHealing,

	InertialField,
	VectorTeleportIn,
	VectorTeleportOut,

	WaypointTeleportIn,
	WaypointTeleportOut,

	RodRespawn
}
