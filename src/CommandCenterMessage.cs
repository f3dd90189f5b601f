/// <summary>
/// Single-member enum whose only value, Rename, is 0.
/// </summary>
public enum CommandCenterMessage
{
	Rename
}
