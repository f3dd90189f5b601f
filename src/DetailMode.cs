/// <summary>
/// Two detail levels: Full (0) and Simple (1).
/// </summary>
public enum DetailMode
{
	Full,
	Simple
}
