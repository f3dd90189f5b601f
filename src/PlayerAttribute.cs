/// <summary>
/// Byte-backed player attribute kinds covering vitals, movement, resistances, ammo regeneration and
/// capacity, rate modifiers and science XP, ending with Count.
/// </summary>
public enum PlayerAttribute : byte
{
	MaxHealth,
	MaxEnergy,
	HealthRegeneration,
	EnergyRegeneration,

	Speed,
	Jump,

	CritModifier,
	SwapCooldownModifier,

	ExposureRank,

	KineticResistance,
	ExplosiveResistance,
	ToxicResistance,
	ThermalResistance,

	Dodge,
	Accuracy,
	GatherDistance,

	ExposureChangeResistance,
	ExposureCooldownTime,


	GravityFactorModifier,

	TechModifier,

	RegenerationAmmoPistol,
	RegenerationAmmoRifle,
	RegenerationAmmoShotgun,
	RegenerationAmmoRocket,
	RegenerationAmmoCanister,
	RegenerationAmmoECell,

	/// <summary>
	/// The six MaxAmmo entries follow the six RegenerationAmmo entries in the same order, six
	/// apart, so Pistol is 20 and 26.
	/// </summary>
	MaxAmmoPistol,
	MaxAmmoRifle,
	MaxAmmoShotgun,
	MaxAmmoRocket,
	MaxAmmoCanister,
	MaxAmmoECell,

	Kits,

	SensorRange,

	MaxShield,
	ShieldRecovery,

	DigRateModifier,
	ReloadRateModifier,
	FireRateModifier,
	EnergyEfficiencyModifier,
	ShieldRecoveryModifier,
	FallDamageModifier,
	SawSpeedModifier,

	PackEfficiencyModifier,

	InventorySize,

	ScienceXP,
	MaxScienceXP,

	Luminosity,
	StealthModifier,

	/// <summary>
	/// Count is 49, the number of attributes before it, and must stay last to keep that meaning.
	/// </summary>
	Count
}
