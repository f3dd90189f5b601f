/*
 * Fires healing projectiles whose heal amount is rolled from the damage stats on each shot,
 * spawned at the muzzle or, when that space is blocked, behind it.
 */
using UnityEngine;

[Factory("Tools", "HealingGun")]
public class HealingGun : ComponentBasedTool
{

    public override void OnEquip()
    {
        base.OnEquip();

        this.projectileVelocity = this.data.GetCustomInt("Velocity");

        // A missing or zero Velocity falls back to 50.
        if (this.projectileVelocity == 0)
            this.projectileVelocity = 50f;

    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward){ 
        projectileConfig.lightBrightness = 1f;
        projectileConfig.lightRadius = 3f;
        projectileConfig.healAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
        nProjectile p;

        if (IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
        {
            p = CreateProjectile(muzzlePosition, muzzleForward, 0f);

        }
        else
        {
            // Spawns muzzle.x back along the aim; the third argument is the time needed to cover
            // that distance, e.g. 1 unit at 50 gives 0.02.
            p = CreateProjectile(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzleForward, Vector2.Distance(muzzlePosition, muzzlePosition - muzzleForward * toolRenderer.muzzle.x) / projectileVelocity);
        }

        if (p != null)
        {
            p.factionID = 2;
        }
    }
}
