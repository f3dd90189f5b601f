public class Faction
{
	public const ushort Player = EOSFactions.PLAYER_FACTION;
	public const ushort Enemy  = EOSFactions.ENEMY_FACTION;
}
