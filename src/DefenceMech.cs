/*
 * Drives a rideable mech vehicle. init copies stats from its VehicleData, builds four arm sprites
 * and an explosive projectile configuration. update then runs each frame and turns rider input
 * into movement, jumps, sounds, energy drain, animation, aiming and firing. The outer arm is drawn
 * through vehicle.backgroundLayer and the inner arms are entity effects; update swaps each between
 * an idle and a firing version. Landing after being airborne calls AoEDamage, which hurts nearby
 * entities outside faction 1. OnActivated starts or stops the looping run sound whose base pitch
 * and volume update scales, and onKill stops it too.
 */
using System;
using System.Linq;

using Lidgren.Network;

using UnityEngine;

[FactoryAttribute("Vehicle", "DefenceMech")]
public class DefenceMech : ScriptedEntityBehaviour
{
    /// <summary>
    /// Idle and firing versions of the outer arm; only the one currently assigned to
    /// vehicle.backgroundLayer is shown.
    /// </summary>
    AnimationEffect armOutter,armFireOutter;
    AnimationEffect armInner,armFireInner;

    /// <summary>
    /// Unit vectors from each arm toward the aim point. The aiming code at the end of update writes
    /// them, and the firing code reads them earlier in the next update.
    /// </summary>
    Vector2 armInnerFoward;
    Vector2 armOutterForward;

    /// <summary>
    /// Set on every airborne frame and cleared on the first standing frame, so AoEDamage runs once
    /// per landing.
    /// </summary>
    bool WasJumping;
    bool playedFootstep;
    /// <summary>
    /// Time of the previous landing; only the landing branch updates it.
    /// </summary>
    double lastStandingTime;
    SoundInstance runSound;
    /// <summary>
    /// Base pitch and volume captured when the loop started. update scales from these rather than
    /// from the live values, so the changes don't compound frame after frame.
    /// </summary>
    float runSoundPitch;
    float runSoundVolume;

    VehicleData vData;

    nProjectileConfiguration projectileConfig;

    /// <summary>
    /// Minimum gap between paired volleys while fire is held.
    /// </summary>
    Timer shotTimer = new Timer(0.2f);

    public override void init()
    {
        Vehicle vehicle = (Vehicle)scriptedEntity;
        vehicle.isMechanical = true;

        vehicle.isPlayerInFront = false;
        vehicle.mountedPlayerBounce = 15.151515f;

        vehicle.jetPackCharges = vehicle.maxJetPackCharges;

        vehicle.fallingDamageModifier = 1f;

        vData = (VehicleData)vehicle.data;

        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        scriptedEntity.gravityFactor = vData.gravityFactor;

        // Both inner arms go into the entity's effects; the idle one stays visible and the firing
        // one is hidden until fire is held.
        armInner = new AnimationEffect(1, 5, "Sprites/Entity/MechArms", 224, 96, 0, new int[] { 0 }, true);//arms
        armInner.pivot = new Vector2(-2, 0);
        scriptedEntity.effects.addEffect(EffectDepth.Last, armInner);
        
        armFireInner = new AnimationEffect(1, 5, "Sprites/Entity/MechArms", 224, 96, 0.066f, new int[] { 2, 3, 4, 5 }, true);//arms firing
        armFireInner.pivot = new Vector2(-2, 0);
        scriptedEntity.effects.addEffect(EffectDepth.Last, armFireInner);
        armFireInner.visible = false;

        // The outer arms are never added to effects; they draw only while assigned to
        // backgroundLayer, which starts with the idle one.
        armFireOutter = new AnimationEffect(3, 5.25f, "Sprites/Entity/MechArms", 224, 96, 0.066f, new int[] { 2, 3, 4, 5 }, true);//arms firing
        armFireOutter.pivot = new Vector2(-2, 0);

        armOutter = new AnimationEffect(3, 5.25f, "Sprites/Entity/MechArms", 224, 96, 0, new int[] { 0 }, true);//arms
        armOutter.pivot = new Vector2(-2, 0);

        vehicle.backgroundLayer = armOutter;

        vehicle.directionFlip = false;

        // The IEDSurface projectile data supplies visuals, collider and impact settings; the
        // damage values are filled in per volley in update.
        ProjectileData projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("IEDSurface");

        projectileConfig = new nProjectileConfiguration();

        projectileConfig.spriteSheet = projectileData.sprite;
        projectileConfig.animFrames = projectileData.animFrames;
        projectileConfig.damageType = DamageType.Explosive;
        projectileConfig.size = projectileData.colliderSize;
        projectileConfig.knockBackStrength = 10;

        projectileConfig.impactSprite = projectileData.impactFX;
        projectileConfig.impactFrameCount = projectileData.impactFrames;
        projectileConfig.impactFps = 0.05f;

        projectileConfig.impactSound = projectileData.impactSound;
        projectileConfig.impactSpritePixelSize = projectileData.baseImpactSize;
        projectileConfig.inhertOwnerVelocity = projectileData.inheritOwnerVelocity;
    }

    public override void update()
    {
        Vehicle vehicle = (Vehicle)scriptedEntity;
        
        // Acceleration is rebuilt from zero every frame, so holding left and right together
        // cancels to 0.
        scriptedEntity.accel.x = 0;
        scriptedEntity.accel.y = 0;
        if (vehicle.energy > 0)
        {
            if (vehicle.mountedPlayer != null)
            {
                if (vehicle.moveLeft)
                {
                    scriptedEntity.accel.x -= vehicle.vehicleAccel.x;
                }
                if (vehicle.moveRight)
                {
                    scriptedEntity.accel.x += vehicle.vehicleAccel.x;
                }
            }

            // With energy, horizontal speed snaps to 0 when there is no input and vel.y is 0, or
            // when input opposes motion. For example, vel.x 4 with accel.x negative becomes 0, so
            // turning around is instant.
            if ((scriptedEntity.accel.x == 0 && scriptedEntity.vel.y == 0) || ((scriptedEntity.accel.x > 0 && scriptedEntity.vel.x < 0) || (scriptedEntity.accel.x < 0 && scriptedEntity.vel.x > 0)))
                scriptedEntity.vel.x = 0;
        }

        //////////////////////// jump ////////////////////////
        if (vehicle.jumpAction && vehicle.standing && scriptedEntity.vel.y >= 0)
        {
            // A jump needs standing and vel.y >= 0. Subtracting jumpAccel pushes vel.y negative,
            // and no energy is required.
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jumpSound), vehicle.pos);
            scriptedEntity.vel.y -= vehicle.jumpAccel;
        }
        ///////////////////////////////////////////////////////
        if (!vehicle.standing)
            WasJumping = true;
        else if (vehicle.currentAnim.frame == 3 || vehicle.currentAnim.frame == 0)
        {
            // The footstep plays once while on frame 0 or 3 and moving. The flag clears only on a
            // standing frame other than 0 or 3, so lingering on frame 3 doesn't repeat it.
            if (!playedFootstep)
            {
                if (scriptedEntity.vel != Vector2.zero)
                {
                    playedFootstep = true;
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("footstepmech"), scriptedEntity.pos);
                }
            }
        }
        else
        {
            playedFootstep = false;
        }


        // runSound exists only between the activation that starts the loop and the one that stops
        // it.
        if (runSound != null)
        {
            runSound.Position = scriptedEntity.pos;
            if (scriptedEntity.vel.x == 0)
            {
                // When standing still horizontally, the loop plays at 75% of its base pitch and
                // half its base volume.
                runSound.Pitch = runSoundPitch * .75f;
                runSound.Volume = runSoundVolume * .5f;
            }
            else
            {
                // per is the fraction of top speed. For example, vel.x -5 with maxVel.x 10 gives
                // 0.5, so pitch and volume are 1.5× base; at top speed both double.
                float per = Mathf.Abs(scriptedEntity.vel.x / scriptedEntity.maxVel.x);
                runSound.Pitch = runSoundPitch + (runSoundPitch * per);
                runSound.Volume = runSoundVolume + (runSoundVolume * per);
            }
        }




        // First standing frame after being airborne: the landing always deals AoEDamage.
        if(vehicle.standing && WasJumping)
        {
            WasJumping = false;

            AoEDamage(vehicle);
            // The land sound needs more than 0.5 since the previous landing. Landings at 10.0 and
            // 10.3 give one sound, though both deal damage.
            if (gc.system.Time - lastStandingTime > .5f)
            {
                if (vData.landSound != string.Empty)
                {
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.landSound), vehicle.pos);
                }
            }
            lastStandingTime = gc.system.Time;
        }

        // Drain is recomputed every frame: zero when still on the ground, runningFuelCost when
        // moving horizontally or airborne.
        vehicle.currentEnergyDrain = 0;
        if (scriptedEntity.vel.x != 0 || !vehicle.standing)
            vehicle.currentEnergyDrain += vehicle.runningFuelCost;

        // Being airborne always counts as running, even with no horizontal speed.
        string animation = "stopped";
        if (vehicle.vel.x != 0)
        {
            animation = "running";
        }
        if (!vehicle.standing)
        {
            animation = "running";
        }
        vehicle.SetAnimation(animation);

        // Without a rider the aim point stays at Vector2.zero, so the arms point at the world
        // origin.
        Vector2 mousePos = Vector2.zero;
        if (vehicle.mountedPlayer != null)
            mousePos = vehicle.mountedPlayer.GetTargetPosition();

        // The sprite flips to face the aim point; an aim point with the same x leaves the facing
        // unchanged.
        if (!scriptedEntity.currentAnim.flipX && mousePos.x < scriptedEntity.pos.x)
            scriptedEntity.currentAnim.flipX = true;
        if (scriptedEntity.currentAnim.flipX && mousePos.x > scriptedEntity.pos.x)
            scriptedEntity.currentAnim.flipX = false;




        // While fire is held, the firing arm sprites replace the idle ones on every frame; the
        // else branch restores them.
        if (vehicle.fire)
        {
            vehicle.backgroundLayer = armFireOutter;
            armFireInner.visible = true;
            armInner.visible = false;
            if (shotTimer.expired())
            {
                // All damage is area damage: the direct hit does 0 and vData.damage applies within
                // range 7.
                projectileConfig.healthDamageAmount = 0;
                projectileConfig.areaHealthDamage = vData.damage;
                projectileConfig.areaRange = 7;

                // The muzzle is the entity position plus the arm's offset, and the direction comes
                // from the forward vectors stored by the previous update's aiming step. On the
                // very first update these vectors are still zero.
                Vector2 firePos = (scriptedEntity.pos + armFireInner.pos);
                Vector2 fireDir = armInnerFoward * 100;
                // One sound covers both projectiles of the volley.
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("Released_Blaster_Bolt_SINGLE_Small_01"), firePos);
                // Each projectile takes the rider's faction and world.
                nProjectile proj = nProjectile.CreateProjectile(firePos, fireDir, .5f, vehicle, projectileConfig, vehicle.mountedPlayer.EOSWorld);
                proj.factionID = vehicle.mountedPlayer.factionID;
                proj.placeableCollides = CollisionType.B;

                proj.size.x = 1;
                proj.size.y = 1;


                firePos = (scriptedEntity.pos + armFireOutter.pos);
                fireDir = armOutterForward * 100;
                nProjectile proj2 = nProjectile.CreateProjectile(firePos, fireDir, .5f, vehicle, projectileConfig, vehicle.mountedPlayer.EOSWorld);
                proj2.factionID = vehicle.mountedPlayer.factionID;
                proj2.placeableCollides = CollisionType.B;

                proj2.size.x = 1;
                proj2.size.y = 1;


                // The timer restarts only after a volley, so a held trigger fires once per timer
                // period.
                shotTimer.reset();
            }
        }
        else
        {
            vehicle.backgroundLayer = armOutter;
            armFireInner.visible = false;
            armInner.visible = true;
        }

        


        // Unflipped facing: no arm is mirrored, outer arms sit at (3, 5.25) and inner arms at (1,
        // 5).
        if (!scriptedEntity.currentAnim.flipX)
        {
            armOutter.flipY = false;
            armOutter.flipX = false;
            armFireOutter.flipY = false;
            armFireOutter.flipX = false;
            armInner.flipY = false;
            armInner.flipX = false;
            armFireInner.flipY = false;
            armFireInner.flipX = false;

            armOutter.pos = new Vector2(3,5.25f);
            armFireOutter.pos = new Vector2(3, 5.25f);
            armInner.pos = new Vector2(1, 5);
            armFireInner.pos = new Vector2(1, 5);



            // The aim direction is measured from the unbobbed arm position; the bob is added
            // afterwards.
            Vector2 arm = mousePos - (scriptedEntity.pos + armOutter.pos);
            arm.Normalize();
            armOutterForward = arm;

            armOutter.angle = Mathf.Atan2(arm.y, arm.x) * Mathf.Rad2Deg;
            // Small vertical bob of amplitude 0.005, cycling with Time.time × 10.
            armOutter.pos.y = armOutter.pos.y + Mathf.Cos(Time.time * 10) * .005f;
            

            arm = mousePos - (scriptedEntity.pos + armInner.pos);
            arm.Normalize();
            armInnerFoward = arm;

            armInner.angle = Mathf.Atan2(arm.y, arm.x) * Mathf.Rad2Deg;
            // The inner arms' bob is phase-shifted by 1337 radians, so the two arms don't move in
            // step.
            armInner.pos.y = armInner.pos.y + Mathf.Cos((Time.time * 10) + 1337) * .005f;



            // The firing arms copy the idle arms' angle and bob, so swapping between them doesn't
            // jump.
            armFireOutter.angle = armOutter.angle;
            armFireOutter.pos.y = armFireOutter.pos.y + Mathf.Cos(Time.time * 10) * .005f;
            armFireInner.angle = armInner.angle;
            armFireInner.pos.y = armFireInner.pos.y + Mathf.Cos((Time.time * 10) + 1337) * .005f;
        }
        else
        {
            // Flipped facing: arm offsets move to 3.8 and 4.5. The inner arms flip only on Y and
            // keep their previous flipX.
            armOutter.flipY = true;
            armOutter.flipX = true;
            armFireOutter.flipY = true;
            armFireOutter.flipX = true;
            armInner.flipY = true;
            armFireInner.flipY = true;

            armOutter.pos = new Vector2(3.8f, 5.25f);
            armFireOutter.pos = new Vector2(3.8f, 5.25f);
            armInner.pos = new Vector2(4.5f, 5);
            armFireInner.pos = new Vector2(4.5f, 5);




            Vector2 arm = mousePos - (scriptedEntity.pos + armOutter.pos);
            arm.Normalize();
            armOutterForward = arm;

            armOutter.angle = Mathf.Atan2(arm.y, arm.x) * Mathf.Rad2Deg;
            armOutter.pos.y = armOutter.pos.y + Mathf.Cos(Time.time * 10) * .005f;


            arm = mousePos - (scriptedEntity.pos + armInner.pos);
            arm.Normalize();
            armInnerFoward = arm;

            armInner.angle = Mathf.Atan2(arm.y, arm.x) * Mathf.Rad2Deg;
            armInner.pos.y = armInner.pos.y + Mathf.Cos((Time.time * 10) + 1337) * .005f;



            armFireOutter.angle = armOutter.angle;
            armFireOutter.pos.y = armFireOutter.pos.y + Mathf.Cos(Time.time * 10) * .005f;
            armFireInner.angle = armInner.angle;
            armFireInner.pos.y = armFireInner.pos.y + Mathf.Cos((Time.time * 10) + 1337) * .005f;
        }
    }

    /// <summary>
    /// Damages everything near a point offset from _entity and spawns a landing explosion there.
    /// </summary>
    public void AoEDamage(Entity _entity)
    {
        // Does nothing unless _entity is in the world EGame.i currently has.
        if (EGame.i.currentWorld != _entity.currentWorld)
        {
            return;
        }
        // A fresh 32-slot array. Unfilled slots stay null and are skipped, which is why the loop
        // covers the whole array rather than n entries.
        Entity[] results = new Entity[32];
        // The centre is (3, 10) from the entity's position, and the search radius is 8.
        Vector2 pos = new Vector2(_entity.pos.x + 3, _entity.pos.y + 10);
        int n = _entity.currentWorld.getEntitiesInRange(pos, 8f, null, ref results);
        foreach (Entity base_entity in results)
        {
            if (base_entity != null)
            {
                // Every result outside faction 1, the faction DefensePlatform gives itself, takes
                // 100 kinetic damage credited to _entity.
                if (base_entity.factionID != 1)
                {
                    base_entity._receiveDamage(DamageType.Kinetic, 100, _entity);
                }
            }
        }
        // A non-looping four-frame explosion is drawn at the damage centre.
        AnimationEffect explosion = new AnimationEffect(pos.x, pos.y,
                            "Sprites/Particles/landExplosion", 256, 96, 0.05f, new int[] { 0, 1, 2, 3 }, false);
        _entity.currentWorld.spriteEffects.addEffect(EffectDepth.Last, explosion);
    }

    public override void onKill()
    {
        // An empty string means no death sound is configured.
        if (vData.deathSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.deathSound), scriptedEntity.pos);
        }

        // Stops the loop so it doesn't keep playing after the vehicle dies.
        if (runSound != null)
        {
            runSound.Stop();
        }

        base.onKill();
    }
    public override void OnActivated(PlayerEntity activator)
    {
        Vehicle vehicle = (Vehicle)scriptedEntity;

        // With a rider present, the loop is stopped and cleared so a later activation can start a
        // new one, and the end sound plays.
        if (vehicle.mountedPlayer != null)
        {
            if (runSound != null)
            {
                runSound.Stop();
                runSound = null;
            }

            if (vData.endSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound), scriptedEntity.pos);
            }
        }
        else
        {
            // With no rider, the loop starts unless already running, and its initial pitch and
            // volume are saved as the base that update scales.
            if (runSound == null && vData.loopSound != string.Empty)
            {
                runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), scriptedEntity.pos);
                runSound.loop = true;

                runSoundPitch = runSound.Pitch;
                runSoundVolume = runSound.Volume;
            }

            if (vData.startSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)vehicle.data).startSound), scriptedEntity.pos);
            }
        }
    }
}
