/// <summary>
/// Single event whose only value, Murdered, is explicitly 0.
/// </summary>
public enum FireSphereEvent
{
	Murdered = 0
}
