// -------------------------------------------
// quest state
public enum QuestState
{
	/// <summary>
	/// Active is 0, so an unassigned QuestState reads as Active.
	/// </summary>
	Active,
	Failed,
	Complete,
};
