/// <summary>
/// Byte values 0, 1, 2 and 4 give Name, Color and Serial separate bits, though no Flags attribute
/// is set.
/// </summary>
public enum ItemFlags : byte
{
	None = 0,
	Name = 1,
	Color = 2,
	Serial = 4
}
