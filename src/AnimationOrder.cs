/// <summary>
/// Byte-backed; LEFT_TO_RIGHT is 0, so an unset field holds it.
/// </summary>
public enum AnimationOrder : byte
{
	LEFT_TO_RIGHT
}
