/// <summary>
/// Numeric world identifiers as ushort constants from 1 to 4.
/// </summary>
public class EOSWorldID
{
	public const ushort LIMBO			= 1;
	public const ushort MAINMENU		= 2;
	public const ushort OVERWORLD		= 3;
	public const ushort ALTERNATE_WORLD = 4;
}
