/// <summary>
/// Byte-backed scopes All, Sector, World and Observer, numbered 0 to 3.
/// </summary>
public enum NetworkScope : byte
{
	All,
	Sector,
	World,
	Observer
}
