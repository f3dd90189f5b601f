/*
 * Component-based tool that fires short-lived area projectiles, and spawns them behind the muzzle
 * when the space ahead is blocked.
 */
using UnityEngine;

[Factory("Tools", "KnockbackRifle")]
public class KnockbackRifle : ComponentBasedTool
{
	public override void OnEquip()
	{
		base.OnEquip();
		
		projectileVelocity = data.GetCustomInt("Velocity");
		// A missing or zero Velocity setting defaults to 40.
		if( projectileVelocity == 0f )
		{
			projectileVelocity = 40f;
		}

		projectileLifeTime = 0.5f;
		projectileConfig.areaRange = 6f;
		projectileConfig.areaHealthDamage = (int)1f;
		projectileConfig.lightBrightness = 1f;
		projectileConfig.lightRadius = 8f * .625f;	
	}
	
	protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
	{
		CheckAmmoEnergy(muzzlePosition);
		if( isFiring )
		{
			toolRenderer.Fire();
			PlayStartSound();
			
			nProjectile p = null;

			// If the span from muzzle.x behind the muzzle to one unit ahead is clear, the
			// projectile spawns at the muzzle. Otherwise it spawns at the rear point and passes
			// the pull-back distance divided by velocity, for example 0.5 / 40 = 0.0125 for a unit
			// forward vector.
			if (IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
			{
				p = CreateProjectile(muzzlePosition, muzzleForward, 0f);
			}
			else
			{
				p = CreateProjectile(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzleForward, Vector2.Distance( muzzlePosition, muzzlePosition - muzzleForward * toolRenderer.muzzle.x ) / projectileVelocity);
			}
		}
	}
}
