/// <summary>
/// Numeric identifiers for kinds of entity, held as ushort constants from 1 to 13; EoSEntity
/// compares its entityTypeID against PLAYER, PROJECTILE and VEHICLE to choose behaviour.
/// </summary>
public class EOSEntityType
{
	public const ushort STASIS        = 1;
	public const ushort PLAYER        = 2;
	public const ushort PROJECTILE    = 3;
	public const ushort WORLD_ITEM    = 4;
	public const ushort CREATURE      = 5;
	public const ushort HOLOPET       = 6;
	public const ushort VEHICLE       = 7;
	public const ushort AMMO_CRATE    = 8;
	public const ushort NPC           = 9;
	public const ushort DEPLOYABLE    = 10;
	public const ushort DRONE         = 11;
	public const ushort PAWN          = 12;
	public const ushort PORTAL        = 13;
}
