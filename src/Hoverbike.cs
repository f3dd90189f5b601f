/*
 * Runs a rideable vehicle each frame. It turns the rider's left and right flags into horizontal
 * acceleration. Jump jumps when standing and turns on a jet pack in the air, and the code tracks
 * energy drain and jet pack charges on the shared Vehicle. init copies tuning from the vehicle's
 * VehicleData into vData, which update and the sound handlers read later. OnActivated starts or
 * stops a looping engine sound, and update scales that sound's pitch and volume with speed.
 * Landing, step, start, end, death and impact sounds play only when their VehicleData name is
 * non-empty.
 */
using UnityEngine;

[FactoryAttribute("Vehicle", "Hoverbike")]
public class Hoverbike : ScriptedEntityBehaviour
{


    /// <summary>
    /// Set when jump is pressed in the air. Cleared when jump is released or the vehicle's charges
    /// reach zero.
    /// </summary>
    private bool jetPackOn;
    private float playerYOffset;
    /// <summary>
    /// Holds last frame's jumpAction, so update can tell a fresh press (false to true) from a held
    /// button, and can detect a release.
    /// </summary>
    private bool wasPressed;
    /// <summary>
    /// Ticks every 0.1 s. Each tick adds a charge while standing and removes one while the jet pack
    /// burns.
    /// </summary>
    private Timer jetPackTimer = new Timer(0.1f);
    private Timer startSoundTimer = new Timer(3d);
    /// <summary>
    /// Game time of the most recent standing frame. A gap over 0.5 s before standing again counts
    /// as a landing.
    /// </summary>
    private double lastStandingTime;
    private VehicleData vData;
    /// <summary>
    /// Makes sure the step sound plays only once while the walk animation stays on frame 3 or 7.
    /// </summary>
    private bool playedFootstep;
    /// <summary>
    /// Records whether the extra 30 gravity is applied. It is cleared by restoring
    /// vData.gravityFactor, so the boost never stacks.
    /// </summary>
    private bool gravitySlopeModified;
    private SoundInstance runSound;
    /// <summary>
    /// Baseline pitch and volume, captured when the engine loop starts. update scales from these
    /// values rather than from the sound's current ones.
    /// </summary>
    private float runSoundPitch;
    private float runSoundVolume;
	

	
    public override void init()
    {
        var vehicle = this.scriptedEntity as Vehicle;
        
        vehicle.isMechanical = false;
        vehicle.isPlayerInFront = true;
        // Equals about 15.15.
        vehicle.mountedPlayerBounce = 1000F / 66F;
        // The vehicle starts with a full set of jet pack charges.
        vehicle.jetPackCharges = vehicle.maxJetPackCharges;
		vehicle.fallingDamageModifier = 1;

        // Cast once here. Every later sound lookup and the gravity restore read this cached
        // VehicleData.
        vData = (VehicleData)vehicle.data;
        scriptedEntity.friction = vData.vehicleFriction;
        scriptedEntity.maxVel = vData.vehicleMaxVel;
        scriptedEntity.maxHealth = vData.maxHealth;
        scriptedEntity.maxEnergy = vData.maxEnergy;
        playerYOffset = vData.pilotOffset.y;
        scriptedEntity.gravityFactor = vData.gravityFactor;
    }
	
    public override void update()
    {
        var vehicle = this.scriptedEntity as Vehicle;
        string newState = "idle";
        bool movedThisFrame = false;
        if (this.scriptedEntity.accel != Vector2.zero)
            movedThisFrame = true;
        // Acceleration is rebuilt from input every frame. Holding left and right together cancels
        // out to 0.
        this.scriptedEntity.accel.x = 0;
        this.scriptedEntity.accel.y = 0;
        // With no energy, acceleration stays zero, so the vehicle only keeps its existing
        // velocity.
        if (vehicle.energy > 0)
        {
            
            
            if (vehicle.mountedPlayer != null)
            {
                if (vehicle.moveLeft)
                {
                    scriptedEntity.accel.x = scriptedEntity.accel.x - vehicle.vehicleAccel.x;

                }
                if (vehicle.moveRight)
                {
                    scriptedEntity.accel.x = scriptedEntity.accel.x + vehicle.vehicleAccel.x;
                }

            }
            // Horizontal velocity is zeroed in two cases. The first is no horizontal input with
            // zero vertical speed. The second is input opposing the motion, which makes reversal
            // instant. Example: vel.x = 5 while pressing left gives accel.x < 0, so vel.x becomes
            // 0.
            if (scriptedEntity.accel.x == 0 && scriptedEntity.vel.y == 0 || (scriptedEntity.accel.x > 0 && scriptedEntity.vel.x < 0 || scriptedEntity.accel.x < 0 && scriptedEntity.vel.x > 0))
            {
                
				scriptedEntity.vel.x = 0;
            }

            
        }
        // A release after a held press stops the jet pack.
        if (!vehicle.jumpAction && wasPressed)
            jetPackOn = false;

        // Adds 30 to gravityFactor once, while standing with the jet pack off. The flag stops the
        // boost from being added again on later frames.
        if (!gravitySlopeModified && vehicle.standing && !jetPackOn)
        {
            vehicle.gravityFactor = vehicle.gravityFactor + 30;
            gravitySlopeModified = true;
        }

        if (gravitySlopeModified)
        {
            // Leaving the ground or starting the jet pack restores the data-driven gravity.
            if (!vehicle.standing || jetPackOn)
            {
                vehicle.gravityFactor = vData.gravityFactor;
                gravitySlopeModified = false;
            }
        }
        
        // Runs only on the frame jump goes down, and only if charges remain. Holding the button
        // does not repeat the jump.
        if (vehicle.jumpAction && !wasPressed && vehicle.jetPackCharges != 0)
        { 
            // Drops the extra gravity before jumping, so the jump starts from base gravity.
            if (gravitySlopeModified)
            {
                vehicle.gravityFactor = vData.gravityFactor;
                gravitySlopeModified = false;
            }


            // On the ground this is a one-off velocity kick, subtracted from vel.y like the jet
            // pack's acceleration. In the air it only sets jetPackOn, and the thrust comes later
            // in this frame.
            if (vehicle.standing)
            {
                scriptedEntity.vel.y = scriptedEntity.vel.y - vehicle.jumpAccel;
                
                if (vData.jumpSound != string.Empty)
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jumpSound), this.scriptedEntity.pos);
            }
            else
            {
                jetPackOn = true;
            }
        }
        // Stops the jet pack as soon as the charges are empty, even while jump is still held.
        if (jetPackOn && vehicle.jetPackCharges == 0)
        {
            jetPackOn = false;
        }
        

        // Must run after the press and release checks above, or the edge detection would compare
        // the frame against itself.
        wasPressed = vehicle.jumpAction;

        // Recomputed from zero each frame. Drain is the running cost while moving horizontally,
        // plus the jet pack cost while thrusting.
        vehicle.currentEnergyDrain = 0;
        if (scriptedEntity.vel.x != 0)
            vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.runningFuelCost;
		
        if (jetPackOn && vehicle.jetPackCharges > 0)
        {
            scriptedEntity.accel.y = scriptedEntity.accel.y - vehicle.jetPackAccel;
            vehicle.currentEnergyDrain = vehicle.currentEnergyDrain + vehicle.jetPackFuelCost;
        }
		
		
		
        // Per 0.1 s tick, a standing vehicle regains one charge up to the maximum, and a burning
        // jet pack spends one. Example: with 10 charges, continuous thrust empties them in about
        // 10 ticks.
        if (jetPackTimer.expired())
        {
            jetPackTimer.reset();

            if (vehicle.standing && vehicle.jetPackCharges < vehicle.maxJetPackCharges)
                vehicle.jetPackCharges++;

            if (jetPackOn && vehicle.jetPackCharges > 0)
                vehicle.jetPackCharges--;

            if (vehicle.maxJetPackCharges == 0)
                jetPackTimer.set(300);
        }

        // Later checks override earlier ones, so the priority is jetpack, then air, then walk,
        // then idle.
        if (vehicle.vel.x != 0)
        {
            newState = "walk";
        }
        if (!vehicle.standing)
        {
            newState = "air";
        }
        if (jetPackOn)
        {
            newState = "jetpack";
        }

        // Facing is saved before SetAnimation and put back after it, so a state change keeps the
        // current direction.
        bool flipped = vehicle.currentAnim.flipX;
        vehicle.SetAnimation(newState);
        vehicle.currentAnim.flipX = flipped;

        //Sound

        if (scriptedEntity.accel == Vector2.zero)
        {
            // With no acceleration, the engine loop idles at 75% of its baseline pitch and half
            // its baseline volume.
            if (runSound != null)
            {
                runSound.Pitch = runSoundPitch * 0.75f;
                runSound.Volume = runSoundVolume * 0.5f;
            }
        }
        else
        {
            if (runSound != null)
            {
                runSound.Position = scriptedEntity.pos;
                // The larger velocity component is divided by the larger max-velocity component.
                // Pitch then rises by that fraction. Example: vel (10,0) and maxVel (20,30) give
                // 10/30 ≈ 0.33, so pitch is 1.33 times the baseline.
                var percentageSpeed = Mathf.Max(Mathf.Abs(scriptedEntity.vel.x), Mathf.Abs(scriptedEntity.vel.y)) / Mathf.Max(Mathf.Abs(scriptedEntity.maxVel.x), Mathf.Abs(scriptedEntity.maxVel.y));
                runSound.Pitch = runSoundPitch + runSoundPitch * percentageSpeed;
                runSound.Volume = runSoundVolume;
            }
        }

        // sounds

        if (vehicle.standing)
        {
            // Plays the land sound only if more than 0.5 s passed since the last standing frame.
            // Staying on the ground refreshes lastStandingTime every frame, so the sound does not
            // repeat.
            if (gc.system.Time - lastStandingTime > 0.5f && vData.landSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.landSound), this.scriptedEntity.pos);

            lastStandingTime = gc.system.Time;

            // The step sound reuses loopSound and plays once per visit to animation frame 3 or 7
            // while moving. Any other frame re-arms it.
            if (vehicle.currentAnim.frame == 3 || vehicle.currentAnim.frame == 7)
            {
                if (!playedFootstep && scriptedEntity.vel != Vector2.zero && vData.loopSound != string.Empty)
                {
                    playedFootstep = true;
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), this.scriptedEntity.pos);
                }
            }
            else
            {
                playedFootstep = false;
            }


        }



    }
    /// <summary>
    /// If a rider is already set, stops the engine loop and plays the end sound. Otherwise it
    /// starts the loop (only if none is running) and plays the start sound.
    /// </summary>
    public override void OnActivated(PlayerEntity activator)
    {
        var vehicle = (Vehicle)this.scriptedEntity;


        if (vehicle.mountedPlayer != null)
        {
            if (runSound != null)
            {
                runSound.Stop();
                runSound = null;
            }
            if (vData.endSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.endSound), this.scriptedEntity.pos);
        }
        else
        {
            if (runSound == null && vData.loopSound != string.Empty)
            {
                runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), this.scriptedEntity.pos);
                // The loop's starting pitch and volume become the baseline that update scales.
                runSound.loop = true;
                runSoundPitch = runSound.Pitch;
                runSoundVolume = runSound.Volume;
            }
            if (vData.startSound != string.Empty)
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)vehicle.data).startSound), this.scriptedEntity.pos);
        }
    }

    

	/// <summary>
	/// Plays the death sound, stops the engine loop, then hands off to the base kill handling.
	/// </summary>
	public override void onKill()
    {
        if (vData.deathSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.deathSound), this.scriptedEntity.pos);
        }
        if (runSound != null)
        {
            runSound.Stop();
            runSound = null;
        }
        base.onKill();
    }

    public override void receiveDamage(DamageType damageType, int amount, Entity from)
    {
        // Next(0,4) returns 0 to 3, so the impact sound plays on about one hit in four.
        if (vData.impactSound != string.Empty && scriptedEntity.random.Next(0,4)<1)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.impactSound), this.scriptedEntity.pos);
        }
        
        // Base damage handling runs whether or not the sound played.
        base.receiveDamage(damageType, amount, from);
    }
}
