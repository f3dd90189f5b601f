/// <summary>
/// Byte-backed biomes; None sits at value 5 between other members, and Count (7) includes it.
/// </summary>
public enum Biome : byte
{
	ProtoLife,
	Comet,
	Dirtball,
	Infested,
	Irradated,
	None,
	Primal,
	Count
}
