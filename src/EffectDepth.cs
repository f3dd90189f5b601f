/// <summary>
/// Effect depths from First to NoLight; Count equals 6.
/// </summary>
public enum EffectDepth
{
	First,
	Background,
	Entity,
	Foreground,
	Last,
	NoLight,
	Count
}
