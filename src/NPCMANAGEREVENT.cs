/// <summary>
/// Single-member enum whose only value, Chat, is 0.
/// </summary>
public enum NPCMANAGEREVENT
{
	Chat
}
