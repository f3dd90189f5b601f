/// <summary>
/// Byte-backed draw layers Dirtball, Structure and Artificle; Count equals 3.
/// </summary>
public enum DrawLayer : byte
{
	Dirtball,
	Structure,
	Artificle,
	Count
}
