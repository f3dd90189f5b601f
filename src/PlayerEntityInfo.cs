/// <summary>
/// Plain data holder for one player's ids, name, admin flag, items and upgrades.
/// </summary>
public class PlayerEntityInfo
{
    public int sessionID, worldID; 
    public string steamID, avatarName;
    public bool isAdmin;
    public WebItemInfo[] gear, inventory;
    public WebUpgradeInfo[] upgrades;
}
