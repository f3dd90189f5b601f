/*
 * A charge-and-release launcher. While the trigger is held, each Fire call consumes ammo and
 * raises chargeTicks, up to maxCharges. Each call also replaces the charge effect at the muzzle
 * with one showing that level's three frames. On mouse-up, the charge sets the projectile's
 * lifetime, light brightness and light radius. The charge effect is then ended and the projectile
 * is fired through the local-owner path. The charge is reset to 0 whether or not a shot left.
 * OnDraw keeps the effect at the muzzle and lets go of it once it is done.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

[Factory("Tools", "ArkLightCharge")]
public class ArkLightCharge : ComponentBasedTool
{
    /// <summary>
    /// Ranges from 0 to maxCharges between presses. It is reset to 0 on every mouse-up.
    /// </summary>
    private int chargeTicks;

    private int maxCharges = 10;

    private string chargeFX = string.Empty;

    private AnimationEffect currentChargeFX;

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
        this.projectileLifeTime += this.data.projectileLife;
        this.projectileVelocity = (float)this.data.GetCustomInt("projSpeed");
        if (this.projectileVelocity == 0f)
        {
            this.projectileVelocity = 35f;
        }
        this.projectileConfig.destoryOnTerrainCollide = false;
        this.chargeFX = this.data.GetCustomString("chargefx");
        // An empty custom string selects the default effect sheet.
        if (this.chargeFX == string.Empty)
        {
            this.chargeFX = "effects/toollightblast";
        }
    }

    protected override void OnProjectileCollideTerrain(nProjectile projectile)
    {
        projectile.accel = Vector2.zero;
        projectile.vel = Vector2.zero;
        projectile.gravityFactor = 0f;
        projectile.expireLifeTimer.set(300.0);
        projectile.size = Vector2.zero;
        SoundData tangible = EGame.i.getDatabase().getTangible<SoundData>("Sounds/SeldaVex/Set 2/FireMeteor");
        gc.system.sound.Play(tangible, projectile.pos);
        base.OnProjectileCollideTerrain(projectile);
    }

    public override void OnMouseUp()
    {
        base.OnMouseUp();
        // The charge is clamped before it is used, so the values below never go past the
        // full-charge level.
        if (this.chargeTicks > this.maxCharges)
        {
            this.chargeTicks = this.maxCharges;
        }
        // For example, 4 ticks give a lifetime of 320, brightness 0.5 + 0.4/2 = 0.7 and radius 8.
        // A full 10 gives 800, 1.0 and 20. Zero ticks give a lifetime of 0, brightness 0.5 and
        // radius 0.
        this.projectileLifeTime = (float)(this.chargeTicks * 80);
        this.projectileConfig.lightBrightness = 0.5f + (float)this.chargeTicks / (float)this.maxCharges / 2f;
        this.projectileConfig.lightRadius = (float)this.chargeTicks * 2f;
        Vector2 muzzlePosition = this.owner.GetMuzzlePosition();
        Vector2 muzzleForward = this.owner.GetMuzzleForward();
        this.CheckAmmoEnergy(muzzlePosition);
        if (this.isFiring)
        {
            if (this.currentChargeFX != null)
            {
                this.currentChargeFX.done = true;
                this.currentChargeFX = null;
            }
            this.PlayStartSound();
            this.toolRenderer.Fire();
            if (this.owner != null && EGame.i.getLocalPlayer() == this.owner)
            {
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
        }
        this.chargeTicks = 0;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        // When the ammo check fails, only CheckAmmoEnergy runs, and no charge is added.
        if (!this.consumeAmmoCheck())
        {
            base.CheckAmmoEnergy(muzzlePosition);
            return;
        }
        if (this.chargeTicks < this.maxCharges)
        {
            this.chargeTicks++;
        }
        if (this.currentChargeFX != null)
        {
            // Marking the old effect done lets isDone end it, so only one charge effect shows.
            this.currentChargeFX.done = true;
        }
        // Level n uses tiles 3n-3 to 3n-1: level 1 shows 0–2 and level 10 shows 27–29. The sheet
        // therefore needs 3 × maxCharges tiles.
        int[] sequence = new int[]
		{
			this.chargeTicks * 3 - 3,
			this.chargeTicks * 3 - 2,
			this.chargeTicks * 3 - 1
		};
        // The effect loops, so it stays until it is marked done.
        this.currentChargeFX = new AnimationEffect(muzzlePosition.x, muzzlePosition.y, this.chargeFX, 64, 64, 0.066f, sequence, true);
        this.owner.currentWorld.spriteEffects.addEffect(EffectDepth.Last, this.currentChargeFX);
    }

    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        float num = (float)(visible ? 0 : 1);
        num *= 0.5f;
        nProjectile nProjectile = this.CreateProjectile(muzzlePosition, muzzleForward, num);
    }

    public override void OnDraw()
    {
        base.OnDraw();
        if (this.currentChargeFX != null)
        {
            this.currentChargeFX.pos = this.owner.GetMuzzlePosition();
            // The reference is dropped once the effect reports done, so later draws stop moving
            // it.
            if (this.currentChargeFX.isDone())
            {
                this.currentChargeFX = null;
            }
        }
    }
}
