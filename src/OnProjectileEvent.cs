/// <summary>
/// Handler for a projectile event that returns a bool.
/// </summary>
public delegate bool OnProjectileEvent(nProjectile proj, ProjectileEvent evt);
