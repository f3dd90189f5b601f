/*
 * Sets up and fires a charge that sticks to terrain. OnEquip reads tuning values from data, treats
 * 0 as unset, falls back to defaults, and copies the results into projectileConfig. Fire spawns
 * the charge only for the local owner: FireSpecial creates it locally, and on a network client the
 * player's network link sends it too. When a charge hits terrain it is frozen in place and its
 * expiry timer restarts with groundLife.
 */
using System.Linq;
using UnityEngine;

[Factory("Tools", "DetonationCharge")]
public class DetonationCharge : ComponentBasedTool
{
    private int pulseRange;
    private int groundLife;

    public override void OnEquip()
    {

        base.OnEquip();

        // Each value read here treats 0 as unset and uses a default instead: KnockBack 10,
        // pulseRange 10, groundLife 300 and projectileVelocity 35.
        if (data.KnockBack != 0)
        {
            KnockBack = data.KnockBack;
        }
        else
        {
            KnockBack = 10;
        }

        // Adds data.projectileLife to the current lifetime rather than assigning it.
        projectileLifeTime += data.projectileLife;

        pulseRange = data.GetCustomInt("pulseRange");
        if(pulseRange == 0)
        {
            pulseRange = 10;
        }
        groundLife = data.GetCustomInt("groundLife");
        if(groundLife == 0)
        {
            groundLife = 300;
        }



        projectileVelocity = data.GetCustomInt("projectileVelocity");
        if (projectileVelocity == 0)
        {
            projectileVelocity = 35;
        }


        // The charge is not destroyed on terrain contact, so OnProjectileCollideTerrain can park
        // it; its area range is pulseRange.
        projectileConfig.areaRange = pulseRange;
        projectileConfig.destoryOnTerrainCollide = false;
        projectileConfig.lightBrightness = 1;
        projectileConfig.lightRadius = 5;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);

        if (!isFiring)
            return;

        PlayStartSound();
        toolRenderer.Fire();

        if (owner != null && EGame.i.getLocalPlayer() == owner)
        {
            Vector2 newMuzzlePosition = muzzlePosition;

            bool visible = true;

            // Tests the span from the back of the tool (muzzle.x behind the muzzle) to one unit
            // ahead; if it is blocked, the shot starts from that back point and is flagged not
            // visible.
            if (!IsWeaponAreaClear(muzzlePosition - (muzzleForward * toolRenderer.muzzle.x), muzzlePosition + (muzzleForward)))
            {
                // It's not clear, fire from the back of our equipment instead!
                newMuzzlePosition = muzzlePosition - (muzzleForward * toolRenderer.muzzle.x);
                visible = false;

            }


            // Area damage is rolled once per shot, before FireSpecial creates the projectile.
            projectileConfig.areaHealthDamage = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);


            FireSpecial(newMuzzlePosition, muzzleForward, visible, null);
            if (gc.net.IsClient && owner.entityTypeID == EntityType.Player)
            {
                (owner as PlayerEntity).Network.FireSpecialWeapon(newMuzzlePosition, muzzleForward, visible, null);
            }
        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        Vector2 pos = muzzlePosition;
        Vector2 forward = muzzleForward;


        // An invisible shot passes 0.5 instead of 0 as CreateProjectile's third argument.
        nProjectile projectile = CreateProjectile(pos, forward, visible ? 0f : 0.5f);

        projectile.size.x = 1;
        projectile.size.y = 1;
        // Offsets of -0.5 shift the 1x1 box back by half its size on each axis.
        projectile.offset.x = -0.5f;
        projectile.offset.y = -0.5f;

    }

    protected override void OnProjectileCollideTerrain(nProjectile projectile)
    {
        projectile.accel = Vector2.zero;
        projectile.vel = Vector2.zero;
        projectile.gravityFactor = 0f;
        // With velocity, acceleration and gravity zeroed, the charge stays where it hit and
        // expires after groundLife (300 by default).
        projectile.expireLifeTimer.set(groundLife);
        base.OnProjectileCollideTerrain(projectile);
    }
}
