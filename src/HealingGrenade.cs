/*
 * Throws a bouncing grenade projectile that heals in an area. OnEquip sets knockback, proximity
 * fuse, velocity and area settings. Fire works only for the local owning player: it rolls the heal
 * amount and launches through FireSpecial, and on a client it also sends the throw over the
 * network.
 */
using UnityEngine;

[Factory("Tools", "HealingGrenade")]
public class HealingGrenade : ComponentBasedTool
{

	private float proximityFuse;

    public override void OnEquip() {
        base.OnEquip();
        // Adds the data's projectile life to the current value on each equip.
        projectileLifeTime = projectileLifeTime + data.projectileLife;

		// A zero KnockBack in the data falls back to 10.
		if (data.KnockBack != 0)
			KnockBack = data.KnockBack;
		else
			KnockBack = 10;

		this.proximityFuse = data.GetCustomFloat("ProxFuseRange");

        this.projectileVelocity = this.data.GetCustomInt("Velocity");

        // A missing or zero Velocity falls back to 30.
        if (this.projectileVelocity == 0)
            this.projectileVelocity = 30f;

         this.projectileConfig.areaRange = 7;
         // The grenade survives terrain hits so it can bounce.
         this.projectileConfig.destoryOnTerrainCollide = false;
         this.projectileConfig.lightBrightness = 1f;
         this.projectileConfig.lightRadius = 5f;

    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        CheckAmmoEnergy(muzzlePosition);
        if(isFiring) {
            PlayStartSound();
            toolRenderer.Fire();

            // Only the local player's own grenade is spawned here; the network copy goes through
            // FireSpecialWeapon.
            if (owner != null && EGame.i.getLocalPlayer() == owner)
            {
                
                var gPosition = muzzlePosition;
                var isVisible = true;
                // If the space from behind the muzzle to just ahead of it is blocked, spawns
                // muzzle.x back along the aim and invisible.
                if (!IsWeaponAreaClear(muzzlePosition - muzzleForward * toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
                {
                    gPosition = muzzlePosition - muzzleForward * toolRenderer.muzzle.x;
                    isVisible = false;
                }

                // The heal amount is rolled anew for each throw.
                projectileConfig.areaHealAmount = GetDamageRange((int)stats.damage, (int)stats.damageRange, true);
                FireSpecial(gPosition, muzzleForward, isVisible, null);

                if(gc.net.IsClient && owner.entityTypeID == (int)EntityType.Player)
                {
                    var sPlayer = (owner as PlayerEntity);
                    sPlayer.Network.FireSpecialWeapon(gPosition, muzzleForward, isVisible, null);

                }
            }

        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
		Vector2 newMuzzlePosition = muzzlePosition;
		Vector2 newMuzzleForward = muzzleForward;

        // Invisible throws pass 0.5 instead of 0.
        var proj = this.CreateProjectile(newMuzzlePosition, newMuzzleForward, visible ? 0.0f : 0.5f);
         proj.nearEntityRange = proximityFuse;
        proj.minBouceVelocity = 0.05f;
        proj.bounciness = 0.55f;

         proj.factionID = 2;
    }
}
