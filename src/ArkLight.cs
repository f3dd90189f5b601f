/*
 * A launcher whose projectile, on hitting terrain, stops in place, stays for 300 s and stops
 * dealing damage. OnEquip fills knockback and speed, with defaults when these are 0, and can set
 * terrain pass-through from custom data. Fire follows the same path as the other tools: only the
 * local owner spawns the projectile, and a client also sends it over the network.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[Factory("Tools", "ArkLight")]
public class ArkLight : ComponentBasedTool
{
    private bool ignoreTerrain;

    public override void OnEquip()
    {
        base.OnEquip();
        if (this.data.KnockBack != 0f)
        {
            this.KnockBack = this.data.KnockBack;
        }
        else
        {
            this.KnockBack = 10f;
        }
        // Only the exact string "true" turns pass-through on; any other value leaves it off.
        if (this.data.GetCustomString("ignoreTerrain") == "true")
        {
            this.ignoreTerrain = true;
        }
        this.projectileVelocity = (float)this.data.GetCustomInt("projSpeed");
        if (this.projectileVelocity == 0f)
        {
            this.projectileVelocity = 25f;
        }
        // Unlike the speed, the lifetime is fixed at 6 and not taken from the data.
        this.projectileLifeTime = 6f;
        this.projectileConfig.lightBrightness = 1f;
        this.projectileConfig.lightRadius = 8f;
        this.projectileConfig.destoryOnTerrainCollide = false;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        this.CheckAmmoEnergy(muzzlePosition);
        if (!this.isFiring)
        {
            return;
        }
        this.PlayStartSound();
        this.toolRenderer.Fire();
        if (this.owner == null || EGame.i.getLocalPlayer() != this.owner)
        {
            return;
        }
        Vector2 muzzlePosition2 = muzzlePosition;
        bool flag = true;
        if (!this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
        {
            muzzlePosition2 = muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x;
            flag = false;
        }
        this.FireSpecial(muzzlePosition2, muzzleForward, flag, null);
        if (gc.net.IsClient && this.owner.entityTypeID == EntityType.Player)
        {
            ((PlayerEntity)this.owner).Network.FireSpecialWeapon(muzzlePosition, muzzleForward, flag, null);
        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        float num = (float)(visible ? 0 : 1);
        num *= 0.5f;
        nProjectile nProjectile = this.CreateProjectile(muzzlePosition, muzzleForward, num);
        // Each projectile carries its own copy of the setting when it is created.
        nProjectile.ignoreTerrain = this.ignoreTerrain;
    }

    protected override void OnProjectileCollideTerrain(nProjectile projectile)
    {
        projectile.accel = Vector2.zero;
        projectile.vel = Vector2.zero;
        projectile.gravityFactor = 0f;
        projectile.expireLifeTimer.set(300.0);
        projectile.size = Vector2.zero;
        // From the moment of landing, the projectile deals no damage.
        projectile.ignoreDamage = true;
        SoundData tangible = EGame.i.getDatabase().getTangible<SoundData>("Sounds/SeldaVex/Set 2/FireMeteor");
        gc.system.sound.Play(tangible, projectile.pos);
        base.OnProjectileCollideTerrain(projectile);
    }
}
