/// <summary>
/// Three projectile event kinds: update 0, deallocate 1, collideTerrain 2.
/// </summary>
public enum ProjectileEvent
{
	update,
	deallocate,
	collideTerrain
}
