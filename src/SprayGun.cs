/*
 * A spray tool that fires slow area-effect projectiles with a random spread of up to 15 degrees
 * either way. The projectiles pass through terrain and deal area damage in timed pulses while
 * drifting upward. OnEquip reads its tuning values from custom data, replacing zeros with
 * defaults. Fire checks ammo, picks a safe muzzle point, and launches the projectile locally. For
 * a client-side player owner, it also sends the same shot over the network.
 */
using System;
using UnityEngine;

[Factory("Tools", "SprayGun")]
public class SprayGun : ComponentBasedTool
{
    private Quaternion Arc;

    private float pulseTimer = 0;
    private int pulseRange = 0;

    public override void OnEquip()
    {
        base.OnEquip();

        // A zero result means the value is absent or zero, and each such value gets a default. For
        // example, a pulse_time of 0 becomes 0.25, and a projectile_velocity of 0 becomes 3.
        pulseRange = data.GetCustomInt("pulse_range");

        if (pulseRange == 0)
        {
            pulseRange = 1;
        }

        pulseTimer = data.GetCustomFloat("pulse_time");

        if (pulseTimer == 0)
        {
            pulseTimer = 0.25f;
        }

        projectileVelocity = data.GetCustomInt("projectile_velocity");

        if (projectileVelocity == 0)
        {
            projectileVelocity = 3;
        }

        projectileLifeTime = 5;
        projectileConfig.areaRange = pulseRange;
        projectileConfig.destoryOnTerrainCollide = false;
        projectileConfig.showAreaBlast = false;
        projectileConfig.lightBrightness = 0.5f;
        projectileConfig.lightRadius = 2;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);

        if (!isFiring)
        {
            return;
        }

        toolRenderer.Fire();

        PlayStartSound();

        Vector2 muzzle = muzzlePosition;
        Vector2 weaponPivot = this.owner.GetWeaponPivot();

        // If the space between the weapon pivot and the muzzle is blocked, the shot starts just in
        // front of the pivot instead, for example when the muzzle is inside a wall.
        if (!this.IsWeaponAreaClear(weaponPivot + muzzleForward, muzzlePosition + muzzleForward))
        {
            muzzle = weaponPivot + muzzleForward;
        }

        Arc = Quaternion.Euler(new Vector3(0f, 0f, muzzleRandom.Range(-15, 15)));
        Vector2 forward = (Vector2)(Arc * muzzleForward);

        // Damage is rolled per shot and stored on the shared projectileConfig before FireSpecial
        // creates the projectile.
        projectileConfig.areaHealthDamage = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);

        FireSpecial(muzzle, forward, true, null);

     
        // broadcast fire command


        if (gc.net.IsClient && owner.entityTypeID == EntityType.Player)
        {


            PlayerEntity localPlayer = (PlayerEntity)owner;



            localPlayer.Network.FireSpecialWeapon(muzzle, forward, true, null);



        }

    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        nProjectile projectile = CreateProjectile(muzzlePosition, muzzleForward, 0);

        projectile.customTimer.set(pulseTimer);
        projectile.size = Vector2.zero;
    }

    protected override void OnProjectileUpdate(nProjectile projectile)
    {
        // Each time the pulse timer expires, the projectile applies its area effect and gains 0.1
        // upward speed until it reaches 1.5. Starting from 0, that takes about 15 pulses.
        if (projectile.customTimer.expired())
        {
            projectile.customTimer.reset();
            projectile.DoAreaEffect();

            if (projectile.vel.y < 1.5f)
            {
                projectile.vel.y += 0.1f;
            }
        }
    }

}
