/*
 * Fires a spread of parallel projectiles. OnEquip reads speed, spacing and count from the tool
 * data, with fallbacks when a value is zero. Fire sets damage and light on projectileConfig. If
 * the area in front of the muzzle is clear, it spawns one projectile per offset position;
 * otherwise it spawns a single projectile from a point pulled back behind the muzzle.
 */
using UnityEngine;

[Factory("Tools", "MultiRifle")]
public class MultiRifle : ComponentBasedTool
{
    float projectileOffset = 0.5f;
    int numProjectiles = 5;

    public override void OnEquip()
    {
        base.OnEquip();
        // A p_speed of zero falls back to 50.
        projectileVelocity = data.GetCustomInt("p_speed");
        if (projectileVelocity == 0)
            projectileVelocity = 50;
        projectileOffset = data.coneAngle;
        if (projectileOffset == 0)
            projectileOffset = 0.5f;
        numProjectiles = data.shotsPerFire;
        // Unlike MultiBeam, an even count is kept as it is. With 4 shots and a spacing of 0.5, the
        // offsets are 0.75, 0.25, -0.25 and -0.75, with none on the centre line.
        if (numProjectiles == 0)
            numProjectiles = 5;
    }
    override protected void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);
        if (isFiring)
        {
            PlayStartSound();

            projectileConfig.healthDamageAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
            projectileConfig.lightBrightness = 1f;
            projectileConfig.lightRadius = 3f;

            if (IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
            {
                CheckAmmoEnergy(muzzlePosition);
                for (int i = 0; i < numProjectiles; i++)
                {
                    // With 5 shots and a spacing of 0.5, the offsets run 1.0, 0.5, 0, -0.5 and
                    // -1.0 from the first shot to the last.
                    float yOffset = ((numProjectiles - 1f) / 2f - i) * projectileOffset;
                    Vector2 dest = owner.GetExtraMuzzlePosition(new Vector2(0, yOffset));
                    CreateProjectile(dest, muzzleForward, 0);
                }
            }
            else
            {
                // The last argument is the distance from the pulled-back point to the muzzle
                // divided by projectileVelocity. With a unit muzzleForward, a muzzle.x of 1 and a
                // speed of 50, that gives 0.02.
                CreateProjectile(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzleForward, Vector2.Distance(muzzlePosition, muzzlePosition - muzzleForward * toolRenderer.muzzle.x) / projectileVelocity);
            }
        }
    }
}
