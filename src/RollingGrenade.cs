/*
 * Throwable area-damage tool. Equipping sets up a projectile that bounces instead of dying on
 * terrain. Fire launches it for the local owner with area damage only and relays the shot when on
 * a client. FireSpecial creates the projectile and applies the proximity range and bounce
 * settings.
 */
using UnityEngine;

[Factory("Tools", "RollingGrenade")]
public class RollingGrenade : ComponentBasedTool {
    
    private float proximityFuse;
    
    public override void OnEquip()
    {
        base.OnEquip();
        
        // projectileLife is added to the base lifetime, not assigned to it.
        projectileLifeTime += data.projectileLife;
        
        // A KnockBack of 0 in data means 10; projectileVelocity likewise falls back to 30 when
        // data gives 0.
        if (data.KnockBack != 0f)
        {
            KnockBack = data.KnockBack;
        }else
        {
            KnockBack = 10f;
        }

        proximityFuse = data.GetCustomFloat("ProximityFuse");
        projectileVelocity = data.GetCustomInt("projectileVelocity");
        if (projectileVelocity == 0)
        {
            projectileVelocity = 30;
        }
        projectileConfig.areaRange = 7;
        projectileConfig.lightBrightness = 1;
        projectileConfig.lightRadius = 8;
        
        projectileConfig.showAreaBlast = true;
        // Kept alive on terrain hits so it can bounce and roll.
        projectileConfig.destoryOnTerrainCollide = false;
    }
    
    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        this.CheckAmmoEnergy(muzzlePosition);
        if (this.isFiring)
        {
            this.PlayStartSound();
            this.toolRenderer.Fire();
            // Only an owner that is the local player creates the shot; on a client, the player's
            // network link also passes it on through FireSpecialWeapon.
            if (this.owner != null && EGame.i.getLocalPlayer() == this.owner)
            {
                Vector2 muzzlePosition2 = muzzlePosition;
                bool isWeaponVisible = true;
                // If the space is blocked from the muzzle pulled back by muzzle.x to one unit
                // ahead, the shot starts from the pulled-back point and is flagged not visible.
                if (!this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
                {
                    muzzlePosition2 = muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x;
                    isWeaponVisible = false;
                }
                // No direct hit damage: all damage comes from the area blast, rolled from damage
                // and damageRange.
                this.projectileConfig.healthDamageAmount = 0;
                this.projectileConfig.areaHealthDamage = this.GetDamageRange((int)this.stats.damage, (int)this.stats.damageRange, true);
                this.FireSpecial(muzzlePosition2, muzzleForward, isWeaponVisible, null);
                if (gc.net.IsClient && this.owner.entityTypeID == EntityType.Player)
                {
                    ((PlayerEntity)this.owner).Network.FireSpecialWeapon(muzzlePosition2, muzzleForward, isWeaponVisible, null);
                }
            }
        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        nProjectile nProjectile = CreateProjectile(muzzlePosition, muzzleForward, visible ? 0f : 0.5f);
        // The proximity value becomes the projectile's nearEntityRange; bounces have no minimum
        // velocity and keep 0.55 of it.
        nProjectile.nearEntityRange = proximityFuse;
        nProjectile.minBouceVelocity = 0f;
        nProjectile.bounciness = .55f;

    }

}
