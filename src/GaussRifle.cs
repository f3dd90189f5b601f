/*
 * A component-based tool whose equip step sets knockback, projectile light and projectile speed,
 * using defaults when the data gives 0. Each shot checks ammo, then, while firing, rolls damage
 * from the stats. It spawns the projectile at the muzzle when the area from the weapon body to
 * just past the muzzle is clear. Otherwise it spawns it back at the weapon body and passes the
 * travel time across that gap.
 */
using UnityEngine;

[Factory("Tools", "GaussRifle")]
public class GaussRifle : ComponentBasedTool
{
	public GaussRifle()
	{
    }

    public override void OnEquip()
    {
        base.OnEquip();

        // A KnockBack of 0 in the data means unset, so the default 11 applies.
        if (data.KnockBack != 0)
            KnockBack = data.KnockBack;
        else
            KnockBack = 11f;

        projectileConfig.lightBrightness = 1f;
        projectileConfig.lightRadius = 5;

        // A missing or zero "projectileVelocity" custom int falls back to 80.
        projectileVelocity = data.GetCustomInt("projectileVelocity");
        if (projectileVelocity == 0)
            projectileVelocity = 80f;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        // Plays the end sound when consumeAmmoCheck returns true, before the energy check and the
        // isFiring test.
        if (consumeAmmoCheck())
            PlayEndSound();

        CheckAmmoEnergy(muzzlePosition);

        if (isFiring)
        {
            PlayStartSound();
            projectileConfig.healthDamageAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);

            // Checks from a point muzzle.x back along the barrel to one forward step past the
            // muzzle.
            if (IsWeaponAreaClear(muzzlePosition - muzzleForward * (toolRenderer.muzzle.x), muzzlePosition + muzzleForward))
            {
                CreateProjectile(muzzlePosition, muzzleForward, 0f);
            }
            else
            {
                // For example, muzzle.x 0.5 with a unit forward and velocity 80 spawns 0.5 back
                // and passes 0.5 / 80 = 0.00625 as the third argument.
                CreateProjectile(muzzlePosition - muzzleForward * (toolRenderer.muzzle.x), muzzleForward, Vector2.Distance(muzzlePosition, muzzlePosition - muzzleForward * (toolRenderer.muzzle.x)) / projectileVelocity);
            }
        }

    }
}
