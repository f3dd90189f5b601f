/// <summary>
/// Humanoid settings that also carry an avatar save for restored players.
/// </summary>
public class PlayerEntitySettings : HumanoidSettings
{
    // for loaded
    public AvatarSave save;
}
