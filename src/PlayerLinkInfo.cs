/// <summary>
/// A connected player as the web panel lists them
/// </summary>
public class PlayerLinkInfo
{
    public int sessionID;
    public string steamID;
    public int worldID;
    public string avatarName;
}
