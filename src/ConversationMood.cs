/// <summary>
/// Ten conversation moods starting with Default (0) and ending with Panic (9).
/// </summary>
public enum ConversationMood
{
	Default,
	Angry,
	Annoyed,
	Farewell,
	Greeting,
	Happy,
	Inquiry,
	Sad,
	Thankful,
	Panic
}
