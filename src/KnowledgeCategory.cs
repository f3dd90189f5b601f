/// <summary>
/// Byte-backed knowledge categories from PhaseWeapons (0) to Tutorial (13); Count equals 14.
/// </summary>
public enum KnowledgeCategory : byte
{
	PhaseWeapons,
	ProjectileWeapons,
	Transportation,
	Utilities,
	FighterArmor,
	ExplorerArmor,
	EnergyWeapons,
	MeleeWeapons,
	BaseConstruction,
	BuilderArmor,
	Companions,
	Consumables,
	Research,
	Tutorial,
	Count
}
