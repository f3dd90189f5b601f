/// <summary>
/// Byte-backed liquids Water, Acid and Lava, numbered 0 to 2.
/// </summary>
public enum LiquidType : byte
{
	Water,
	Acid,
	Lava
}
