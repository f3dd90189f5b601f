/*
 * Missile weapon that launches lit projectiles. Equip sets the knockback (default 11), the
 * velocity from the custom "ProjectileVelocity" value (default 40), a 2 second lifetime and the
 * light. Each shot rolls area and direct damage, then spawns the projectile at the muzzle. If the
 * way in front is blocked, the projectile instead starts further back with a delay.
 */
using UnityEngine;

[Factory("Tools", "MissileLauncher")]
public class MissileLauncher : ComponentBasedTool
{
    public override void OnEquip()
    {
        base.OnEquip();
        if (data.KnockBack != 0)
        {
            KnockBack = data.KnockBack;
        }
        else
        {
            KnockBack = 11f;
        }
        projectileVelocity = data.GetCustomInt("ProjectileVelocity");
        if (projectileVelocity == 0f)
        {
            projectileVelocity = 40f;
        }
        projectileLifeTime = 2f;
        projectileConfig.lightBrightness = 1f;
        projectileConfig.lightRadius = 5f;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        if (consumeAmmoCheck())
        {
            PlayEndSound();
        }
        // Area damage and direct damage are rolled separately, so the two can differ on one shot.
        projectileConfig.areaHealthDamage = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
        CheckAmmoEnergy(muzzlePosition);
        if (isFiring)
        {
            PlayStartSound();
            projectileConfig.healthDamageAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
            // Tests the span from muzzle.x units behind the muzzle to one forward step ahead of
            // it.
            if (IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
            {
                CreateProjectile(muzzlePosition, muzzleForward, 0f);
            }
            else
            {
                // Starts the projectile at the rear point and passes that distance divided by
                // velocity; with a unit forward vector, muzzle.x 0.8 and velocity 40 this is 0.02.
                CreateProjectile(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzleForward, (Vector2.Distance(muzzlePosition, muzzlePosition - muzzleForward * toolRenderer.muzzle.x) / projectileVelocity));
            }
        }
    }
}
