/*
 * Drives a mountable raptor vehicle. init copies tuning from its VehicleData into the entity.
 * update rebuilds acceleration from the rider's left, right and jump inputs, then handles jetpack
 * charges, energy drain, animation and sounds. Between frames it carries last frame's jump input
 * for press detection, the jetpack state, an extra-gravity flag and the last grounded time used
 * for landing sounds.
 */
using UnityEngine;

/// <summary>
/// Mounted Vehicle entity behaviour. Defines how the vehicle controls, handles movement, and looks when someone is mounted.
/// </summary>
[Factory("Vehicle", "RaptorMount")]
public class RaptorMount : ScriptedEntityBehaviour {
    /// <summary>
    /// Player jetpack state.
    /// </summary>
    private bool jetPackOn;
    /// <summary>
    /// How high up the player is rendered.
    /// </summary>
    private float playerYOffset;
    private bool wasPressed;
    private double lastStandingTime;
    private VehicleData vData;
    private bool playedFootstep;
    private bool gravitySlopeModified;
    private SoundInstance jetpackSound;
    #region Timers

    /// <summary>
    /// Jetpack fuel regeneration timer.
    /// </summary>
    private Timer jetPackTimer = new Timer(0.1f);

    /// <summary>
    /// How long until the player hops on the Mount, fires the necessary actions.
    /// </summary>
    private Timer startSoundTimer = new Timer(3);

    #endregion

    public override void init() {
        Vehicle v = this.scriptedEntity as Vehicle;

        v.isMechanical = false;
        v.isPlayerInFront = true;
        v.mountedPlayerBounce = 15.151515f;
        v.jetPackCharges = v.maxJetPackCharges;
        v.fallingDamageModifier = 1f;
        this.vData = (VehicleData)v.data;
        this.scriptedEntity.friction = vData.vehicleFriction;
        this.scriptedEntity.maxVel = vData.vehicleMaxVel;
        this.scriptedEntity.maxHealth = vData.maxHealth;
        this.scriptedEntity.maxEnergy = vData.maxEnergy;
        this.playerYOffset = vData.pilotOffset.y;
        this.scriptedEntity.gravityFactor = vData.gravityFactor;
    }

    /// <summary>
    /// Update the vehicle's state.
    /// </summary>
    public override void update() {
        Vehicle v = this.scriptedEntity as Vehicle;
        string animName = "Idle";
        bool isMoving = false;
        if (this.scriptedEntity.accel != Vector2.zero) isMoving = true;
        // Acceleration is rebuilt from input on every update, so releasing a key stops the push at
        // once, and pressing both directions cancels to zero.
        this.scriptedEntity.accel.x = 0;
        this.scriptedEntity.accel.y = 0;


        #region Vehicle movement

        //force vehicle lockdown if out of power
        if (v.energy > 0) {
            //Move the vehicle forward in either direction when someone is using it
            if (v.mountedPlayer != null) {
                if (v.moveLeft) this.scriptedEntity.accel.x += -v.vehicleAccel.x;
                if (v.moveRight) this.scriptedEntity.accel.x += v.vehicleAccel.x;
            }

            //kill any residual movement when neither input is applied
            if ((this.scriptedEntity.accel.x == 0 && this.scriptedEntity.vel.y == 0) || (this.scriptedEntity.accel.x > 0 && this.scriptedEntity.vel.x < 0) || (this.scriptedEntity.accel.x < 0 && this.scriptedEntity.vel.x > 0)) this.scriptedEntity.vel.x = 0;
        }

        if (!v.jumpAction) {
            // wasPressed still holds last frame's input here, so this catches the release of jump
            // and ends the jetpack burn.
            if (this.wasPressed == true) {
                jetPackOn = false;
            }
        }
        // While grounded with the jetpack off, gravity is raised by 30 once; the flag stops it
        // stacking each frame and marks that the data value must be restored when the mount leaves
        // the ground or starts the jetpack.
        if (!gravitySlopeModified) {
            if (v.standing) {
                if (!jetPackOn) {
                    v.gravityFactor += 30f;
                    this.gravitySlopeModified = true;
                }
            }
        }
        if (gravitySlopeModified) {
            if (!v.standing || jetPackOn) {
                v.gravityFactor = vData.gravityFactor;
                this.gravitySlopeModified = false;
            }
        }
        if (v.jumpAction) {
            // Acts only on the frame jump goes down, and even a ground jump needs a charge: on the
            // ground it adds jumpAccel upward, in the air it starts the jetpack.
            if (!this.wasPressed && v.jetPackCharges != 0) {
                //do a jump!			
                if (this.gravitySlopeModified) {
                    v.gravityFactor = vData.gravityFactor;
                    this.gravitySlopeModified = false;
                }
                if (v.standing) {
                    this.scriptedEntity.vel.y -= v.jumpAccel;
                    if (vData.jumpSound != string.Empty) gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jumpSound), this.scriptedEntity.pos);
                } else {
                    jetPackOn = true;
                }
            }
        }

        if (jetPackOn) {
            if (v.jetPackCharges == 0) jetPackOn = false;
        }

        //Move and apply jetpack
        wasPressed = v.jumpAction;

        // Drain is recomputed from zero each frame: running cost while moving horizontally, plus
        // jetpack cost while it burns.
        v.currentEnergyDrain = 0;
        if (this.scriptedEntity.vel.x != 0)
            v.currentEnergyDrain += v.runningFuelCost;
        if (jetPackOn && v.jetPackCharges > 0) {
            this.scriptedEntity.accel.y -= v.jetPackAccel;
            v.currentEnergyDrain += v.jetPackFuelCost;

            // The first burning frame plays a start sound and keeps a looping one in jetpackSound;
            // later frames move the loop with the mount, and the end of the burn plays a stop
            // sound and releases it.
            if (jetpackSound == null) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("526B15FE-66BA-CCBB-FA1B-D14EFDE6F5D7"), v.pos);
                jetpackSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("550C16C5-06CD-31D1-A3DE-E9165C1C4F27"), v.pos);
                jetpackSound.loop = true;
            } else {
                jetpackSound.Position = v.pos;
            }
        } else {
            if (jetpackSound != null) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("550C14CF-62AB-A46A-A845-638A1E4EAB87"), v.pos);
                jetpackSound.Stop();
                jetpackSound = null;
            }
        }
        //Jetpack Fuel Logic
        if (jetPackTimer.expired()) {
            // At each 0.1 timer period the fuel moves by one: a grounded mount regains a charge up
            // to the maximum, and a burning jetpack spends one, so 10 charges last ten periods of
            // burn.
            jetPackTimer.reset();
            if (v.standing && v.jetPackCharges < v.maxJetPackCharges) {
                v.jetPackCharges++;
            }
            if (jetPackOn && v.jetPackCharges > 0) {
                v.jetPackCharges--;
            }

            // With no jetpack capacity the check is pushed out to a 300 interval.
            if (v.maxJetPackCharges == 0) jetPackTimer.set(300d);
        }
        #endregion

        #region Look and animate

        //check for direction and animation
        if (v.vel.x != 0) {
            // Later assignments win, giving Hopping over Airborne over Run over Idle.
            animName = "Run";
        }
        //Jet pack trumps everything
        if (!v.standing) {
            animName = "Airborne";
        }
        if (jetPackOn) {
            animName = "Hopping";
        }


        #endregion

        //fix playerAnim's flip

        bool flip = v.currentAnim.flipX;
        // flipX is saved before SetAnimation and written back after it, so the facing survives the
        // switch.
        v.SetAnimation(animName);
        v.currentAnim.flipX = flip;


        if (v.standing) {
            // lastStandingTime is refreshed on every grounded frame, so a gap over 0.5 means the
            // mount was airborne that long: leaving the ground at 10.0 and landing at 10.8 plays
            // the landing sound.
            if (gc.system.Time - lastStandingTime > 0.5f && vData.landSound != string.Empty) {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.landSound), scriptedEntity.pos);
            }
            lastStandingTime = gc.system.Time;
            // Footsteps fall on animation frames 3 and 7; playedFootstep lets each sound once
            // while that frame is showing and clears on any other frame.
            if (v.currentAnim.frame == 3 || v.currentAnim.frame == 7) {
                if (!playedFootstep && scriptedEntity.vel != Vector2.zero && vData.loopSound != string.Empty) {
                    playedFootstep = true;
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), scriptedEntity.pos);
                }
            } else {
                playedFootstep = false;
            }
        }
    }

    public override void onKill() {
        if (vData.deathSound != string.Empty) gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.deathSound), scriptedEntity.pos);
        base.onKill();
    }

    public override void receiveDamage(DamageType damageType, int amount, Entity from) {
        // The impact sound plays only when Next(0, 4) yields 0.
        if (vData.impactSound != string.Empty && scriptedEntity.random.Next(0, 4) < 1) gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.impactSound), scriptedEntity.pos);
        base.receiveDamage(damageType, amount, from);
    }
}
