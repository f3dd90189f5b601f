public class EntityType
{
	public const ushort StasisPlayer = EOSEntityType.STASIS;
	public const ushort Player       = EOSEntityType.PLAYER;
	public const ushort Projectile   = EOSEntityType.PROJECTILE;
	public const ushort WorldItem    = EOSEntityType.WORLD_ITEM;
	public const ushort Creature     = EOSEntityType.CREATURE;
	public const ushort Holopet      = EOSEntityType.HOLOPET;
	public const ushort Vehicle      = EOSEntityType.VEHICLE;
	public const ushort NPC          = EOSEntityType.NPC;
	public const ushort Deployable   = EOSEntityType.DEPLOYABLE;
	public const ushort Drone        = EOSEntityType.DRONE;
	public const ushort Pawn         = EOSEntityType.PAWN;
	public const ushort Portal       = EOSEntityType.PORTAL;
	// kinds the tools pass over that no entity registers
	public const ushort Tile         = 14;
	public const ushort Placeable    = 15;
	public const ushort Tracker      = 16;
	public const ushort Power        = 17;
}
