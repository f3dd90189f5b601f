/*
 * Drives a vehicle as a walking mech with a jetpack and an optional mining-laser turret. init
 * copies movement, health and energy settings from VehicleData. The turret, beam length and pick
 * data are set up only when a "turretAnim" custom string is present. Each update aims and fires
 * the turret first, then handles steering, jumping and jetpack charges, energy drain, the
 * animation choice and the footstep and landing sounds. The engine loop sound is started and
 * stopped by activation, its base pitch and volume are captured then, and update scales them with
 * speed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * A special script to modify behaviour of a vehicle to work like a small robot.
 * */
[Factory("Vehicle", "ChickenMech")]
public class ChickenMech : ScriptedEntityBehaviour {
    /// <summary>
    /// Set when jump is pressed in the air. It is cleared when jump is released or the charges run
    /// out.
    /// </summary>
    bool jetPackOn;
    Timer jetPackTimer = new Timer(.1f);
    float playerYOffset;
    /// <summary>
    /// Holds the jump input from the previous update, so a jump or jetpack starts only on a new
    /// press.
    /// </summary>
    bool wasPressed;
    /// <summary>
    /// Game time of the last update in which the vehicle was standing. It is used to detect a
    /// landing after more than half a second off the ground.
    /// </summary>
    double lastStandingTime;
    VehicleData vData;
    bool playedFootstep;
    /// <summary>
    /// True while gravityFactor carries the extra +30 used on the ground. It makes sure the extra
    /// is added only once and later restored to the data value.
    /// </summary>
    bool gravitySlopeModified;
    SoundInstance jetPackSound;
    SoundInstance runSound;
    float runSoundPitch;
    float runSoundVolume;
    AnimationEffect miningTurret;
    Timer startSoundTimer = new Timer(3);
    Vector2 turretPos = Vector2.zero;
    Vector2 turretPosFlipped = Vector2.zero;
    float pivotX;
    /// <summary>
    /// Limits turret damage to one raycast every 0.1 seconds while fire is held.
    /// </summary>
    Timer fireTimer = new Timer(.1f);
    int baseDamage;
    ToolPickData laserPickData;
    float beamLength = 12;
    Laser laser;
    bool hit = false;
    /// <summary>
    /// Filled by the collision raycast in FireWeapon.
    /// </summary>
    Point tile = new Point();
    public override void init() {
        Vehicle vehicle = scriptedEntity as Vehicle;
        vehicle.isMechanical = false;
        vehicle.isPlayerInFront = false;
        vehicle.mountedPlayerBounce = 15.151515f;
        vehicle.jetPackCharges = vehicle.maxJetPackCharges;
        vehicle.fallingDamageModifier = 1;
        vData = (VehicleData)vehicle.data;

        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        playerYOffset = vData.pilotOffset.y;
        scriptedEntity.gravityFactor = vData.gravityFactor;
        string turretAnim = vData.GetCustomString("turretAnim");
        // The turret and its laser exist only when the data names a turret animation. Otherwise
        // miningTurret stays null and update never calls FireWeapon.
        if (turretAnim != string.Empty) {
            miningTurret = new AnimationEffect(1, 2.5f, turretAnim, 64, 32, 0, new int[1], true);
            pivotX = vData.GetCustomFloat("pivotX");
            miningTurret.pivot = new Vector2(pivotX, 0);
            scriptedEntity.effects.addEffect(EffectDepth.Last, miningTurret);
            turretPos = vData.GetCustomVector2("pos");
            turretPosFlipped = vData.GetCustomVector2("posFlipped");
            beamLength = vData.GetCustomFloat("beamLength");
            // A missing or zero beamLength in the data falls back to 12.
            if (beamLength == 0) beamLength = 12;
            string laserPick = vData.GetCustomString("pickData");
            if (laserPick == string.Empty) laserPick = "f3mpickcut";
            laserPickData = EGame.i.getDatabase().getTangible<ToolPickData>(laserPick);
            vehicle.nearEntityRange = 5;
        }
    }

    /// <summary>
    /// Uses one offset for both facings, so the turret no longer shifts when the mech flips.
    /// </summary>
    public void SetTurret(Vector2 newPos) {
        turretPos = newPos;
        turretPosFlipped = newPos;
    }

    public override void update() {
        string newAnim = "idle";

        Vehicle vehicle = scriptedEntity as Vehicle;
        if (miningTurret != null) {
            FireWeapon(vehicle);
        }
        // Acceleration is rebuilt from input on every update, so it never carries over from the
        // last frame.
        scriptedEntity.accel.x = 0;
        scriptedEntity.accel.y = 0;
        // With no energy, steering input is ignored and the horizontal velocity is left alone.
        if (vehicle.energy > 0) {
            if (vehicle.mountedPlayer != null) {
                if (vehicle.moveLeft) {
                    scriptedEntity.accel.x -= vehicle.vehicleAccel.x;
                }
                if (vehicle.moveRight) {
                    scriptedEntity.accel.x += vehicle.vehicleAccel.x;
                }
            }
            // Because && binds tighter than ||, velocity x is zeroed in two cases. One is no input
            // while vertical velocity is zero. The other is input that opposes the current motion,
            // such as pressing right while moving left, which gives an instant stop or turnaround
            // rather than sliding.
            if (scriptedEntity.accel.x == 0 && scriptedEntity.vel.y == 0 || (scriptedEntity.accel.x > 0 && scriptedEntity.vel.x < 0) ||
            (scriptedEntity.accel.x < 0 && scriptedEntity.vel.x > 0)) {
                scriptedEntity.vel.x = 0;
            }

        }
        if (!vehicle.jumpAction && wasPressed) {
            jetPackOn = false;
        }
        // Extra gravity while standing presses the mech down slopes, and it is dropped again as
        // soon as it leaves the ground or the jetpack fires.
        if (!gravitySlopeModified && vehicle.standing && !jetPackOn) {
            vehicle.gravityFactor += 30; // shove the mech into the slope to make it go down nicely
            gravitySlopeModified = true;
        }

        if (gravitySlopeModified) {
            if (!vehicle.standing || jetPackOn) {
                vehicle.gravityFactor = vData.gravityFactor;
                gravitySlopeModified = false;
            }
        }
        // A new press needs at least one charge. On the ground it jumps by subtracting jumpAccel
        // from vel.y, the same direction the jetpack thrust uses. In the air it switches the
        // jetpack on.
        if(vehicle.jumpAction && !wasPressed && vehicle.jetPackCharges != 0) {
            if (gravitySlopeModified) {
                vehicle.gravityFactor = vData.gravityFactor;
                gravitySlopeModified = false;
            }
            if(vehicle.standing) {
                scriptedEntity.vel.y -= vehicle.jumpAccel;
                if (vData.jumpSound != string.Empty) {
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jumpSound), scriptedEntity.pos);
                }
            } else {
                jetPackOn = true;
            }
        }
        if(jetPackOn && vehicle.jetPackCharges == 0) {
            jetPackOn = false;
        }

        wasPressed = vehicle.jumpAction;
        // Drain is rebuilt each update: running cost while moving sideways, plus jetpack cost
        // while thrusting.
        vehicle.currentEnergyDrain = 0;
        if(scriptedEntity.vel.x != 0) {
            vehicle.currentEnergyDrain += vehicle.runningFuelCost;
        }
        if(jetPackOn && vehicle.jetPackCharges > 0) {
            scriptedEntity.accel.y -= vehicle.jetPackAccel;
            vehicle.currentEnergyDrain += vehicle.jetPackFuelCost;
        }

        // Runs every 0.1 seconds. Standing adds one charge up to the maximum, and an active
        // jetpack removes one. So standing with the jetpack on, 3 of 5 charges goes to 4 and back
        // to 3.
        if (jetPackTimer.expired()) {
            jetPackTimer.reset();
            if (vehicle.standing && vehicle.jetPackCharges < vehicle.maxJetPackCharges) {
                vehicle.jetPackCharges++;
            }
            if(jetPackOn && vehicle.jetPackCharges > 0) {
                vehicle.jetPackCharges--;
            }
            if (vehicle.maxJetPackCharges == 0) {
                jetPackTimer.set(300);
            }
        }
        // Later checks override earlier ones, so the priority is jetpack, then jumping, then
        // running, then idle.
        if(vehicle.vel.x != 0) {
            newAnim = "running";
        }

        if(!vehicle.standing) newAnim = "jumping";

        if(jetPackOn) {
            newAnim = "jetpack";
            if (jetPackSound == null) {
                jetPackSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)vData).jetPackSound), scriptedEntity.pos);
            } else {
                jetPackSound.Position = vehicle.pos;
            }
        } else {
            if (jetPackSound != null) {
                jetPackSound.Stop();
                jetPackSound = null;
            }
        }
        if(runSound != null) {
            runSound.Position = scriptedEntity.pos;
            // When still, the loop plays at 75% of its base pitch and 50% of its base volume. When
            // moving, both scale by 1 + |vel.x / maxVel.x|, so at half speed they are 1.5 times
            // the base and at full speed 2 times.
            if(scriptedEntity.vel.x == 0) {
                runSound.Pitch = runSoundPitch * .75f;
                runSound.Volume = runSoundVolume * .5f;
            } else {
                float normalizeVel = Mathf.Abs(scriptedEntity.vel.x / scriptedEntity.maxVel.x);
                runSound.Pitch = runSoundPitch + runSoundPitch * normalizeVel;
                runSound.Volume = runSoundVolume + runSoundVolume * normalizeVel;
            }
        }
        // SetAnimation may swap the animation, so the facing is saved first and put back
        // afterwards.
        bool flipped = vehicle.currentAnim.flipX;
        vehicle.SetAnimation(newAnim);
        vehicle.currentAnim.flipX = flipped;

        if(vehicle.standing) {
            // The landing sound plays only when more than 0.5 seconds have passed since the last
            // standing update, because lastStandingTime is refreshed only while standing.
            if(gc.system.Time - lastStandingTime > .5f && vData.landSound != string.Empty) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.landSound), scriptedEntity.pos);
            }
            lastStandingTime = gc.system.Time;
            // The footstep plays once on frame 3 or 7 while moving. playedFootstep blocks repeats
            // during the same frame and is reset on any other frame while standing.
            if(vehicle.currentAnim.frame == 3 || vehicle.currentAnim.frame == 7) {
                if(!playedFootstep && scriptedEntity.vel != Vector2.zero) {
                    playedFootstep = true;
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("f3mfootstep"), scriptedEntity.pos);
                }
            } else {
                playedFootstep = false;
            }
        }
    }

    /// <summary>
    /// Stops the looping sounds and removes the laser before base cleanup, since they belong to
    /// this behaviour and not to the entity.
    /// </summary>
    public override void onKill() {
        if(vData.deathSound != string.Empty) {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.deathSound), scriptedEntity.pos);
        }
        if(runSound != null) {
            runSound.Stop();
        }
        if(jetPackSound != null) {
            jetPackSound.Stop();
        }
        if (laser != null) {
            Laser.Remove(laser);
        }
        base.onKill();
    }
    public override void receiveDamage(DamageType damageType, int amount, Entity from) {
        // The impact sound plays only when Next(0,4) returns a value below 1.
        if(vData.impactSound != string.Empty && scriptedEntity.random.Next(0,4) < 1) {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.impactSound), scriptedEntity.pos);
        }
        base.receiveDamage(damageType, amount, from);
    }

    public override void OnActivated(PlayerEntity activator) {
        Vehicle vehicle = (Vehicle)scriptedEntity;
        // With a pilot mounted, activation stops the engine loop and plays the end sound. With
        // none, it starts the loop and plays the start sound.
        if(vehicle.mountedPlayer != null) {
            if(runSound != null) {
                runSound.Stop();
                runSound = null;
            }
            if(vData.endSound != string.Empty) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound), scriptedEntity.pos);
            }
        } else {
            // The null check stops a second loop from starting. The base pitch and volume saved
            // here are what update scales by speed.
            if (runSound == null && vData.loopSound != string.Empty) {
                runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), scriptedEntity.pos);
                runSound.loop = true;
                runSoundPitch = runSound.Pitch;
                runSoundVolume = runSound.Volume;
            }
            if(vData.startSound != string.Empty) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)vehicle.data).startSound), scriptedEntity.pos);

            }
        }
        
    }

    void FireWeapon(Vehicle vehicle) {
        // The damage is cached from the data on the first call. A data damage of 0 keeps it at 0,
        // so it is read again on each call.
        if(baseDamage == 0)
            baseDamage = ((VehicleData)vehicle.data).damage;
        if (vehicle.currentAnim.flipX) {
            miningTurret.pos = turretPosFlipped;
        } else miningTurret.pos = turretPos;
        // Without a pilot the turret keeps following the facing, but the laser is hidden and
        // nothing is aimed or fired.
        if(vehicle.mountedPlayer == null) {
            if (laser != null) laser.SetVisible(false);
            return;
        }
        if (vehicle.mountedPlayer.EOSWorld == null) return;
        // Worlds that forbid tile removal disable the turret altogether. The laser's visibility is
        // not changed here.
        if (!vehicle.mountedPlayer.EOSWorld.allowTileRemove) return;
        // The unit vector from the turret's world position to the pilot's target is used for the
        // turret angle, the beam start and the raycasts.
        Vector2 mid = (vehicle.mountedPlayer.GetTargetPosition() - (scriptedEntity.pos + miningTurret.pos)).normalized;

        miningTurret.angle = Mathf.Atan2(mid.y, mid.x) * Mathf.Rad2Deg;

        // Each update starts from 12, so the beam length set in init is replaced here.
        beamLength = 12f;

        // The beam starts 0.9 units along the aim so the raycasts don't begin inside the turret.
        Vector2 start = vehicle.pos + miningTurret.pos + (mid * .9f);
        Vector2 end = mid * beamLength;
        float distance = 0;
        // The raycast gets the direction scaled by the length, not an endpoint. On a blocking tile
        // the beam is cut to the hit distance, so entities behind a wall are not reached.
        if(vehicle.mountedPlayer.EOSWorld.collisionMap.raycastTest(start.x, start.y, end.x, end.y, true, vehicle.mountedPlayer.EOSWorld.IsLaserWeaponBlocked, out distance, out tile)) {
            beamLength = distance;
            end = mid * beamLength;
        }

        // Damage is applied only where the pilot is the local player, once per 0.1-second timer
        // tick while fire is held.
        if (vehicle.fire && fireTimer.expired() && vehicle.mountedPlayer == EGame.i.getLocalPlayer()) {
            fireTimer.reset();
            
            // Up to 10 entities are collected, and the first null entry marks the end of the hits.
            Entity[] hitEnts = new Entity[10];
            vehicle.mountedPlayer.EOSWorld.raycastEntities(start.x, start.y, end.x, end.y, vehicle, ref hitEnts);
            for (int i = 0; i < hitEnts.Length; i++) {
                if (hitEnts[i] == null) {
                    break;
                }
                if (hitEnts[i].entityTypeID != EntityType.Creature) {
                    continue;
                }
                // Creatures in faction 1 are skipped; all other creatures on the beam take damage.
                if (hitEnts[i].factionID == 1) {
                    continue;
                }
                // Integer halving plus a random roll. For base 20 that is 10 plus Next(0, 20). For
                // base 5 it is 2 plus Next(0, 5).
                int dam = baseDamage / 2 + vehicle.random.Next(0, baseDamage);
                ((Creature)hitEnts[i]).receiveDamage(DamageType.Kinetic, dam, vehicle.mountedPlayer, DamageInfo.None, true);
            }
        }
        // From here on, end is the absolute beam end point used to place the laser, no longer a
        // direction.
        end = start + mid * beamLength;

        if (vehicle.mountedPlayer != null) {
            if(laser == null) {
                // The laser is created on first use from the pilot's world and kept until onKill
                // removes it.
                laser = vehicle.mountedPlayer.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("laser_pink"));
            }
            if (laser != null) {
                laser.SetPosition(start.x, start.y, end.x, end.y);
                laser.SetEndHit(hit);
                // The beam is drawn only while fire is held in foreground mode, but it is placed
                // every update so it appears in the right spot at once.
                laser.SetVisible(vehicle.fire && vehicle.foregroundMode);
            }
        }
    }
}
