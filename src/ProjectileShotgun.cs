/*
 * Fires a spread of projectiles for a tool whose settings come from its item data. OnEquip reads
 * speed, cone angle, shot count and knockback from that data and sizes the shotRays buffer, which
 * Fire refills on every shot. Fire checks ammo first and shoots only while isFiring is set. When
 * IsWeaponAreaClear fails for the muzzle area, it sends one projectile from the weapon pivot
 * instead of the spread.
 */
using System;
using UnityEngine;

[Factory("Tools" , "ProjectileShotGun")]
public class ProjectileShotGun : ComponentBasedTool
{
    Quaternion Arc;
    float[] shotRays;

    float projectileOffset = 10;

    int numProjectiles = 13;

    public ProjectileShotGun() : base()
    {
    }

    public override void OnEquip()
    {
        base.OnEquip();

        //interpret custom data

        projectileVelocity = data.GetCustomInt("fireSpeed");
        // A fireSpeed of 0, which includes a missing key, falls back to a velocity of 40.
        if (projectileVelocity == 0)
            projectileVelocity = 40;

        projectileOffset = data.coneAngle;
        numProjectiles = data.shotsPerFire;

        // An even shot count is raised by one, so 6 becomes 7. Fire halves the angle step for the
        // first n/2 rays and flips and doubles it after that.
        if (numProjectiles % 2 == 0)
        {
            numProjectiles = data.shotsPerFire + 1;
        }


        if (data.KnockBack != 0)
        {
            KnockBack = data.KnockBack;
        }
        else
        {
            KnockBack = 2.5f; //default knockback
        }

        shotRays = new float[numProjectiles];
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);

        if (isFiring)
        {
            toolRenderer.Fire();
            PlayStartSound();

            //Shoot projectiles

            if (owner != null)
            {
                Vector2 finalShootDirection = Vector2.zero;
                // Damage is rolled once, before either branch creates projectiles, so every pellet
                // of one trigger pull is made from the same config values.
                projectileConfig.healthDamageAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);

                projectileConfig.lightBrightness = 1;
                projectileConfig.lightRadius = 3;
               
                if (!IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
                {
                        // The last argument is the muzzle offset length divided by
                        // projectileVelocity. An offset of 2 units at speed 40 gives 0.05.
                        CreateProjectile(owner.GetWeaponPivot() + owner.GetMuzzleForward(), muzzleForward,
                            Vector2.Distance(muzzlePosition, muzzlePosition - muzzleForward * toolRenderer.muzzle.x) / projectileVelocity);
                }

                else
                {
                    float ArcStep = projectileOffset;

                    for (int i = 0; i < shotRays.Length; i++)
                    {
                        // Worked example with coneAngle 40 and 7 shots, ignoring the ±4 jitter:
                        // the rays come out at 39, 19, 9, 4, -11, -21 and -41 degrees. The step
                        // halves to 20, 10 and 5, then at i = 3 it turns to -10 and doubles.
                        shotRays[i] = ArcStep - 1f + RandomExtensions.Range(muzzleRandom, -4f, 4f);

                        if (i < shotRays.Length / 2)
                            ArcStep /= 2f;
                        else
                        {
                            if (ArcStep > 0)
                                ArcStep *= -1;

                            ArcStep *= 2f;

                        }




                        // Quaternion.Euler takes degrees, so this rotates muzzleForward about the
                        // z axis by the ray's angle.
                        Arc = Quaternion.Euler(new Vector3(0, 0, shotRays[i]));
                        finalShootDirection = Arc * muzzleForward;

                        CreateProjectile(muzzlePosition, finalShootDirection, 0);
                    }
                }
                
            }
        }
    }
}
