/*
 * Works as a charge weapon. While the trigger is held, each Fire call that has ammo raises the
 * charge up to maxCharges, restarts the charge animation at the frames for that level, and moves,
 * pitches and louders a looping sound. On mouse release, OnMouseUp turns the accumulated
 * chargeTicks into the projectile's lifetime, speed, light radius and damage, uses ammo, and
 * spawns the projectile. It then resets the charge and stops the loop. OnDraw keeps the charge
 * effect on the muzzle, and OnUnequip stops any loop still playing.
 */
using UnityEngine;

[Factory("Tools","ChargeBlast")]
public class ChargeBlast : ComponentBasedTool
{
    int chargeTicks = 0;
    float chargedProjectileLife = 0f;
    int damage = 0;
    string chargeFX = string.Empty;

    float baseVelocity = 35;
    AnimationEffect currentChargeFX = null;

    string chassisProj = string.Empty;

    int maxCharges = 0;
    float damagePerCharge = 0f;
    float velocityPerCharge = 0f;

    string singleLoop = string.Empty;
    SoundInstance loopSound = null;

    public override void OnEquip()
    {
        base.OnEquip();

        //overrites whatever is passed by the ProjectileConfig

        KnockBack = data.KnockBack;

        // Zero is treated as unset for each custom value read here, and a built-in default is used
        // instead.
        if (KnockBack == 0f)
            KnockBack = 10f;


        this.projectileLifeTime += data.projectileLife;
        damage = 0; 

        maxCharges = data.GetCustomInt("max_charges");
        if (maxCharges == 0)
            maxCharges = 10;

        damagePerCharge = data.GetCustomFloat("damage_per_charge");
        if (damagePerCharge == 0f)
            damagePerCharge = 2.5f;

        velocityPerCharge = data.GetCustomFloat("velocity_per_charge");
        if (velocityPerCharge == 0f)
            velocityPerCharge = 5f;

        chargeFX = data.GetCustomString("charge_anim");
        if (chargeFX == string.Empty)
            chargeFX = "ChargeFX01";

        // The base velocity is read as an int custom value, so fractional speeds cannot be
        // configured.
        baseVelocity = data.GetCustomInt("chassisBaseVelocity");
        if (baseVelocity == 0f)
            baseVelocity = 60;
        
        // Remembers the equipped projectile, which is used for charge levels that have no
        // projectile_N entry of their own.
        chassisProj = projectileGUID;

        singleLoop = data.GetCustomString("loop_anim");

    }

    public override void OnMouseUp()
    {
        base.OnMouseUp();

        // Clamped to 10 whatever maxCharges is, so the lifetime tops out at 10 × 80 = 800.
        if (chargeTicks > 10)
            chargeTicks = 10;
        
        chargedProjectileLife = chargeTicks * 80; //max 800 frames
        projectileLifeTime = chargedProjectileLife;
        // A higher charge makes a slower projectile: with a base of 60 and 5 per charge, 4 ticks
        // gives 40.
        projectileVelocity = baseVelocity - (chargeTicks * velocityPerCharge);
        projectileConfig.lightBrightness = 1f;
        projectileConfig.lightRadius = 3.0f + (chargeTicks / 3f);

        //if this is standalone, getDamageRange should equal (max - min) + (min*chargeTicks)
        projectileConfig.healthDamageAmount = this.GetDamageRange((int)stats.damage, (int)stats.damageRange, true) + (int)(chargeTicks * damagePerCharge);

        // A reload skips firing after the config has been changed, and chargeTicks is left as it
        // is.
        if (reloading)
            return;

        consumeAmmo();
        if (EGame.i.getLocalPlayer() == owner)
        {
            if(data.hideAmmo)
                StatsUIAPI.SendClipChange(AmmoType.Count, 0, 0);
            else
                StatsUIAPI.SendClipChange(data.ammoType, (int)getLoadedAmmo(), (int)stats.clipSize);
            
        }


        // When the path from the pivot to the muzzle is clear, the shot starts at the muzzle;
        // otherwise it starts at the pivot with a time offset of pivot-to-muzzle distance divided
        // by velocity.
        if (IsWeaponAreaClear(owner.GetWeaponPivot() + owner.GetMuzzleForward(), owner.GetMuzzlePosition() + owner.GetMuzzleForward()) == true)
        {
            //fire from Mouth
            nProjectile np = CreateProjectile(owner.GetMuzzlePosition(), owner.GetMuzzleForward(), 0f);
         
            // An optional loop sound is chosen per charge level through the key loop_sound_N.
            string loop = data.GetCustomString("loop_sound_" + chargeTicks);
            if (loop != string.Empty)
                np.loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(loop), np.pos);


        }
        else
        {
            //fire from pivot
            nProjectile np = CreateProjectile(owner.GetWeaponPivot() + owner.GetMuzzleForward(), owner.GetMuzzleForward(), Vector2.Distance(owner.GetWeaponPivot(), owner.GetMuzzlePosition()) / projectileVelocity);
            string loop = data.GetCustomString("loop_sound_" + chargeTicks);
            if (loop != string.Empty)
                np.loopSound = gc.system.sound.Play( EGame.i.getDatabase().getTangible<SoundData>(loop), np.pos);
            
        }

   

        // Resets the charge so the next hold starts from zero.
        chargeTicks = 0;

        if (currentChargeFX != null)
        {
            currentChargeFX.done = true;
            currentChargeFX = null;
        }

        PlayStartSound();


        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }
    }

    protected override void  Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {

        if(consumeAmmoCheck() == false)
        {
            base.CheckAmmoEnergy(muzzlePosition);
            return;
        }


        // Each Fire tick while the trigger is held adds one charge, capped at maxCharges.
        if (chargeTicks < maxCharges)
            chargeTicks++;

        if (currentChargeFX != null)
            currentChargeFX.done = true;

        // Each level uses three consecutive sheet frames, so level 3 plays frames 6, 7 and 8.
        int[] frames = new int[3] 
        {
            chargeTicks * 3 - 3,
            chargeTicks * 3 - 2,
            chargeTicks * 3 - 1
        };

        currentChargeFX = new AnimationEffect(muzzlePosition.x, muzzlePosition.y, chargeFX, 64, 64, 0.066f, frames, true);
        owner.currentWorld.spriteEffects.addEffect(EffectDepth.Last, currentChargeFX);

        // The projectile is looked up for the current charge level through projectile_N.
        projectileGUID = data.GetCustomString("projectile_" + chargeTicks);

        if (projectileGUID == string.Empty)
            projectileGUID = chassisProj;

        if (loopSound == null)
        {
            loopSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(singleLoop), muzzlePosition);
            loopSound.loop = true;
        }

        if (loopSound != null)
        {
            loopSound.Position = muzzlePosition;
            // Pitch goes from 0.8 to 1.2 and volume from 0.5 to 1.0 with the charge fraction, so 5
            // of 10 gives pitch 1.0 and volume 0.75.
            loopSound.Pitch = 0.8f + 0.4f * ((float)chargeTicks / (float)maxCharges);
            loopSound.Volume = 0.5f + 0.5f * ((float)chargeTicks / (float)maxCharges);
        }



    }

    public override void OnDraw()
    {
        base.OnDraw();

        if (currentChargeFX != null)
        {
            currentChargeFX.pos = owner.GetMuzzlePosition();

            // The reference is dropped once the effect has finished so that it is not moved again.
            if (currentChargeFX.isDone())
                currentChargeFX = null;
        }
    }


    public override void OnUnequip()
    {

        // The charge loop is stopped before base unequip so it cannot keep playing.
        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }
        base.OnUnequip();
    }
}
