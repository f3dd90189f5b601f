/// <summary>
/// Outpost kinds Fortress, Island and Bunker, numbered 0 to 2.
/// </summary>
public enum OutpostType
{
	Fortress,
	Island,
	Bunker
}
