/// <summary>
/// Four values, None, A, B and Both, with Both as the last member.
/// </summary>
public enum CollisionType
{
	None,
	A,
	B,
	Both
}
