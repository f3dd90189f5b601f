/// <summary>
/// Three content bundles, Resources, Sound and Sprite, with Count equal to 3.
/// </summary>
public enum ContentBundle
{
	Resources,
	Sound,
	Sprite,
	Count
}
