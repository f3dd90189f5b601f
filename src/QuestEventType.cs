// -------------------------------------------
// quest events
public enum QuestEventType
{
	/// <summary>
	/// Numbered implicitly, from Added at 0 to Update at 3.
	/// </summary>
	Added,
	Abort,
	Complete,
	Update,
}
