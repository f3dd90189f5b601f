/// <summary>
/// Struct pairing a goal's text with a completion flag.
/// </summary>
public struct GoalInfo
{
	public string text;

	public bool complete;
}
