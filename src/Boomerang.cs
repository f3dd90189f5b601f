/*
 * Makes a tool whose shot flies out, pulses area damage on a timer while in flight, and on dying
 * spawns a second projectile that homes back to the owner. customInt marks the phase: 0 for the
 * outbound shot and 1 for the return shot, which is created with a target. Only the local player's
 * copy fires and spawns the return; on a client it also sends each shot through FireSpecialWeapon.
 * Equip-time settings come from the tool data, with fallbacks when a value is zero.
 */
using UnityEngine;

[Factory("Tools", "Boomerang")]
public class Boomerang : ComponentBasedTool
{
    int pulseRange;
    float pulseTimer;

    public Boomerang() : base() { }
    public override void OnEquip()
    {
        base.OnEquip();

        // Adds the data's projectile life to whatever base.OnEquip left, rather than replacing it.
        projectileLifeTime += (float)data.projectileLife;

        // A KnockBack of zero in the data counts as unset and falls back to 10.
        if (data.KnockBack != 0)
            KnockBack = data.KnockBack;
        else
            KnockBack = 10f;

        //retrieve custom settings or set defaults
        //sets the pulseRange, if pulseRange is not set or null AKA 0, default to pulseRange of 1
        pulseRange = data.GetCustomInt("pulseRange");
        if (pulseRange == 0)
            pulseRange = 1;
        //sets the pulseTimer, same as pulse range
        pulseTimer = data.GetCustomFloat("pulseTimer");
        if (pulseTimer == 0)
            pulseTimer = 0.1f;
        //used to set the return velocity of the boomerang
        projectileVelocity = data.GetCustomInt("return-velocity");
        if (projectileVelocity == 0)
            projectileVelocity = 30f;
        //This tool uses 0 ammo to fire for the initial shot
        ammoPerShot = 0;
        //This tool always loads 1 bullet
        setLoadedAmmo(1);
        //config area pulse
        projectileConfig.areaRange = pulseRange;
        projectileConfig.showAreaBlast = false;
        projectileConfig.lightBrightness = 1f;
        projectileConfig.lightRadius = 5f;
    }
    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);
        if (isFiring)
        {
            PlayStartSound();
            toolRenderer.Fire();
            if (owner != null && EGame.i.getLocalPlayer() == owner)
            {
                Vector2 firingPosition = muzzlePosition;//store the firing position for the first boomerang shot
                bool Visible = true;
                // If the space from the weapon's rear point to one unit past the muzzle is
                // blocked, the shot starts back along the barrel by muzzle.x. It is then marked
                // not visible, which makes FireSpecial pass 0.5 instead of 0.
                if (!IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
                {
                    firingPosition = muzzlePosition - muzzleForward * toolRenderer.muzzle.x;
                    
                    Visible = false;
                }
                // Area damage is computed for each shot from the current damage and damage-range
                // stats.
                projectileConfig.areaHealthDamage = GetDamageRange((int)stats.damage, (int)stats.damageRange);
                FireSpecial(firingPosition, muzzleForward, Visible, null);

                if (gc.net.IsClient && owner.entityTypeID == (int)EntityType.Player)
                {
                    ((PlayerEntity)owner).Network.FireSpecialWeapon(firingPosition, muzzleForward, Visible, null);
                }


            }
        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
       nProjectile boom = null;
        // No target means an outbound shot. With a target it is the return shot: it is flagged
        // customInt 1, ignores gravity and lives 1.5 times as long, so a life of 2 becomes 3.
        if(target == null)
        {
            boom = CreateProjectile(muzzlePosition, muzzleForward, visible ? 0f : 0.5f);
        }
        else
        {
            boom = CreateProjectile(muzzlePosition, muzzleForward, 0);
            boom.customInt = 1;
            boom.gravityFactor = 0;
            boom.expireLifeTimer.set(projectileLifeTime * 1.5f);
        }

        
    }

    protected override void OnProjectileUpdate(nProjectile projectile)
    {
        //update timers of area range spawn
        if (projectile.customTimer.expired())
        {
            // The timer is restarted at each expiry, so pulses repeat for as long as the
            // projectile lives.
            projectile.customTimer.reset();
            projectile.DoAreaEffect();
        }

        //return to the sender bonk bonk!
        if (projectile.customInt == 1)
        {
            // Within 1.5 units of the owner the return shot ends by forcing its life timer done.
            // Otherwise its velocity is reset on every update to point straight at the owner at
            // projectileVelocity, for example 30 units per second.
            if (Vector2.Distance(projectile.pos, owner.pos) < 1.5)
            {
                projectile.expireLifeTimer.forceDone();
            }
            else
            {
                Vector2 direction = (owner.pos - projectile.pos).normalized;
                Vector2 velocity = direction * projectileVelocity;

                projectile.vel = velocity;
            }
        }
        base.OnProjectileUpdate(projectile);
    }

    protected override void OnProjectileKilled(nProjectile projectile)
    {
        base.OnProjectileKilled(projectile);
        // Only the outbound shot's death spawns a return, so the returning shot ending does not
        // start another one.
        if(projectile.customInt == 0)
        {
            Vector2 p = projectile.pos;
            Vector2 dir = (owner.pos - p).normalized;
            if (owner == EGame.i.getLocalPlayer())
            {
                FireSpecial(p, dir, true, (EoSEntity)owner);

                if (gc.net.IsClient && owner.entityTypeID == (int)EntityType.Player)
                {
                    ((PlayerEntity)owner).Network.FireSpecialWeapon(p, dir, true, owner);
                }
            }
        }
    }

    /// <summary>
    /// Reload only clears the reloading flag and sets endShotLock. It pairs with the single round
    /// loaded by setLoadedAmmo(1) on equip.
    /// </summary>
    public override void OnReload()
    {
        reloading = false;
        endShotLock = true;
    }
}
