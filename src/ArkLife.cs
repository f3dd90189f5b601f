/*
 * A launcher whose projectile stops where it hits terrain and then pulses on its own timer.
 * OnEquip reads custom data values and falls back to defaults when a value is 0. Fire spawns the
 * projectile only on the local owner's machine, and a client also sends it over the network. After
 * landing, each pulse runs the projectile's area effect and applies the "GarbageCan" effect to
 * each player within pulseRange.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[Factory("Tools", "ArkLife")]
public class ArkLife : ComponentBasedTool
{
    private int pulseRange;

    private float pulseTimer;

    private int aoeDamage;

    public override void OnEquip()
    {
        base.OnEquip();
        // A knockback of 0 counts as unset and falls back to 10.
        if (this.data.KnockBack != 0f)
        {
            this.KnockBack = this.data.KnockBack;
        }
        else
        {
            this.KnockBack = 10f;
        }
        // The data's projectile life is added to the current lifetime rather than replacing it.
        this.projectileLifeTime += this.data.projectileLife;
        this.pulseRange = this.data.GetCustomInt("pulseRange");
        // Each zero value gets a default: range 10, pulse interval 5 s, area damage 25, projectile
        // speed 35.
        if (this.pulseRange == 0)
        {
            this.pulseRange = 10;
        }
        this.pulseTimer = this.data.GetCustomFloat("pulsefreq");
        if (this.pulseTimer == 0f)
        {
            this.pulseTimer = 5f;
        }
        this.aoeDamage = this.data.GetCustomInt("aoedamage");
        if (this.aoeDamage == 0)
        {
            this.aoeDamage = 25;
        }
        this.projectileVelocity = (float)this.data.GetCustomInt("projSpeed");
        if (this.projectileVelocity == 0f)
        {
            this.projectileVelocity = 35f;
        }
        // The projectile's area range matches the pulse radius, so the area effect and the player
        // scan cover the same distance.
        this.projectileConfig.areaRange = (float)this.pulseRange;
        this.projectileConfig.lightBrightness = 1f;
        this.projectileConfig.lightRadius = 8f;
        // The projectile must survive hitting terrain so that OnProjectileCollideTerrain can
        // anchor it there.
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
        // Non-local owners only play the sound and the muzzle animation; the local owner creates
        // the projectile.
        if (this.owner == null || EGame.i.getLocalPlayer() != this.owner)
        {
            return;
        }
        Vector2 muzzlePosition2 = muzzlePosition;
        bool flag = true;
        // If the stretch from one muzzle length behind the muzzle to one unit ahead is blocked,
        // the spawn point is pulled back by muzzle.x and the flag becomes false.
        if (!this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
        {
            muzzlePosition2 = muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x;
            flag = false;
        }
        this.projectileConfig.areaHealthDamage = this.aoeDamage;
        this.FireSpecial(muzzlePosition2, muzzleForward, flag, null);
        // A client forwards the unadjusted muzzle position with the flag.
        if (gc.net.IsClient && this.owner.entityTypeID == EntityType.Player)
        {
            ((PlayerEntity)this.owner).Network.FireSpecialWeapon(muzzlePosition, muzzleForward, flag, null);
        }
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        // The delay is 0 when visible and 0.5 when not.
        float visTime = (float)(visible ? 0 : 1);
        visTime *= 0.5f;
        nProjectile nProjectile = this.CreateProjectile(muzzlePosition, muzzleForward, visTime);
    }

    protected override void OnProjectileCollideTerrain(nProjectile projectile)
    {
        projectile.accel = Vector2.zero;
        projectile.vel = Vector2.zero;
        projectile.gravityFactor = 0f;
        // After landing, the projectile stays for 300 s and its pulse timer is armed with the
        // pulse interval.
        projectile.expireLifeTimer.set(300.0);
        projectile.customTimer.set((double)this.pulseTimer);
        projectile.size = Vector2.zero;
        SoundData tangible = EGame.i.getDatabase().getTangible<SoundData>("Sounds/SeldaVex/Set 2/FireMeteor");
        gc.system.sound.Play(tangible, projectile.pos);
        base.OnProjectileCollideTerrain(projectile);
    }

    protected override void OnProjectileUpdate(nProjectile projectile)
    {
        base.OnProjectileUpdate(projectile);
        if (!projectile.customTimer.expired())
        {
            return;
        }
        projectile.customTimer.reset();
        projectile.DoAreaEffect();
        // A fresh 25-slot buffer is used on each pulse, so at most 25 entities are checked, up to
        // the first null.
        Entity[] entitiesInRange = new Entity[25];
        projectile.currentWorld.getEntitiesInRange(projectile.pos, (float)this.pulseRange, null, ref entitiesInRange);
        for (int i = 0; i < entitiesInRange.Length; i++)
        {
            if (entitiesInRange[i] == null)
            {
                break;
            }
            if (entitiesInRange[i].entityTypeID == EntityType.Player)
            {
                ((PlayerEntity)entitiesInRange[i]).ApplyEffect("GarbageCan", this.owner);
            }
        }
    }
}
