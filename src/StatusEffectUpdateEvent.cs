/// <summary>
/// Three event kinds: Added 0, Removed 1, Update 2.
/// </summary>
public enum StatusEffectUpdateEvent
{
	Added,
	Removed,
	Update,
}
