// player customData keys
public static class GUID
{
	// set once a player has used a slash command
	public const string DEVELOPER_MODE = "DEVELOPER_MODE";
}
