/// <summary>
/// Item change kinds: Set (0) and Charges (1).
/// </summary>
public enum ItemChangeEvent
{
	Set,
	Charges
}
