/// <summary>
/// Craft quest messages State, Marked and FX, numbered from 0 to 2.
/// </summary>
public enum CraftQuestMessage
{
	State,
	Marked,
	FX
}
