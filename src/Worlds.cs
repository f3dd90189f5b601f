/// <summary>
/// Re-exports two world IDs from EOSWorldID as ushort constants.
/// </summary>
public class Worlds
{
	public const ushort MainMenu  = EOSWorldID.MAINMENU;
	public const ushort Overworld = EOSWorldID.OVERWORLD;
}
