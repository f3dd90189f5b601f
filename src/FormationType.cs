/// <summary>
/// Byte-backed formation kinds with Undefined as 0; Count equals 5.
/// </summary>
public enum FormationType : byte
{
	Undefined,
	Trees,
	Vines,
	StaticPlants,
	StaticCeiling,
	Count
}
