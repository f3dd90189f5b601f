/// <summary>
/// Byte-backed tool part kinds; Count is last and equals 7.
/// </summary>
public enum ToolPart : byte
{
	Frame,
	Barrel,
	Butt,
	Clip,
	Handle,
	Scope,
	Undergrip,
	Count
}
