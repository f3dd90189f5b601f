/// <summary>
/// Numeric faction identifiers as ushort constants, 1 and 2.
/// </summary>
public class EOSFactions
{
	public const ushort PLAYER_FACTION = 1;
	public const ushort ENEMY_FACTION = 2;
}
