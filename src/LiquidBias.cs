/// <summary>
/// Byte-backed bias with None as 0, followed by Left and Right.
/// </summary>
public enum LiquidBias : byte
{
	None,
	Left,
	Right
}
