/*
 * Holds game scripts that the factory finds through FactoryAttribute. CoreMissile and CoreRifle
 * are tools that fire projectiles; the missile also picks a nearby target and steers toward it.
 * CountDownLatch blocks waiters until a count reaches zero. The Crab creature keeps its speeds,
 * timers, wall-grind time and last trace in its own fields, and the singleton states CrabWander
 * and CrabAttack read and change them, switching to each other when the hate target changes.
 * CrabMount rebuilds a ridden vehicle's movement, jetpack, energy drain, animation and sounds on
 * every update, and the crafting classes and two quest scripts track crafted or held items and
 * show progress through SetGoalInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Coherent.UI.Binding;
using UnityEngine;

/// <summary>
/// A tool that fires an area-damage projectile. When a non-allied entity stands near the owner's
/// target position, the projectile ignores terrain and bends its velocity toward that entity on
/// every projectile update.
/// </summary>
[FactoryAttribute("Tools", "CoreTrackerMissile")]
public class CoreMissile : ComponentBasedTool
{

    public CoreMissile() : base()
    {
    }



    public override void OnEquip()
    {
        base.OnEquip();

        // A KnockBack of zero in the data counts as unset and falls back to 11.
        if (this.data.KnockBack != 0)
        {
            this.KnockBack = this.data.KnockBack;
        }
        else
        {
            this.KnockBack = 11f;
        }

        // The velocity comes from a custom int in the tool data, and a zero result falls back to
        // 15. Lifetime, light and area range are set after base.OnEquip, so these are the values
        // in effect.
        this.projectileVelocity = (float)this.data.GetCustomInt(f.S.A.jn(-1639522261));

        if (this.projectileVelocity == 0)
            this.projectileVelocity = 15;

        this.projectileLifeTime = 20;
        this.projectileConfig.lightBrightness = 1f;
        this.projectileConfig.lightRadius = 5;
        this.projectileConfig.areaRange = 5f;
    }


    /// <summary>
    /// The entity chosen on the latest local shot. It is cleared before each search and passed both
    /// to FireSpecial and over the network.
    /// </summary>
    EoSEntity aggroTarget;

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        this.CheckAmmoEnergy(muzzlePosition);

        if (this.isFiring)
        {
            this.PlayStartSound();

            // Passed to FireSpecial as its visible argument. It stays true unless the space in
            // front of the weapon is blocked.
            bool flag = true;

            this.toolRenderer.Fire();

            // Only an owner that is the local player searches for a target and creates a
            // projectile here. For any other owner, only the sound and renderer effect run.
            if (this.owner != null && EGame.i.getLocalPlayer() == this.owner)
            {
                // Checks the span from the muzzle pulled back by muzzle.x to one step ahead. If it
                // is blocked, the shot starts from the pulled-back point. For example, muzzle
                // (10,4), forward (1,0) and muzzle.x 0.5 check (9.5,4) to (11,4), and the shot
                // then spawns at (9.5,4).
                if (!this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
                {
                    muzzlePosition -= muzzleForward * this.toolRenderer.muzzle.x;
                    flag = false;
                }

                this.aggroTarget = null;

                // Looks at no more than five entities within radius 5 of the owner's target
                // position. The loop stops at the first empty slot, skips the owner's own faction
                // and takes the first entity that is left.
                Entity[] aggroTargets = new Entity[5];
                this.owner.currentWorld.getEntitiesInRange(this.owner.GetTargetPosition(), 5f, null, ref aggroTargets);
                for (int i = 0; i < aggroTargets.Length; i++)
                {
                    if (aggroTargets[i] == null)
                        break;

                    if (aggroTargets[i].factionID == this.owner.factionID)
                        continue;

                    this.aggroTarget = (EoSEntity)aggroTargets[i];
                    break;
                }

                // All damage goes through the area value, and the direct health damage is set to
                // zero. The area value is drawn from the damage stats on each shot.
                this.projectileConfig.areaHealthDamage = this.GetDamageRange((int)this.stats.damage, (int)this.stats.damageRange, true);
                this.projectileConfig.healthDamageAmount = 0;

                this.FireSpecial(muzzlePosition, muzzleForward, flag, this.aggroTarget);

                // When gc.net.IsClient is true and the owner is a player, the same position,
                // direction, visibility and target are sent through FireSpecialWeapon.
                if (gc.net.IsClient == true)
                {
                    if (this.owner.entityTypeID == EntityType.Player)
                    {
                        ((PlayerEntity)this.owner).Network.FireSpecialWeapon(muzzlePosition, muzzleForward, flag, this.aggroTarget);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With a target, the projectile keeps the target in customEntity and the time of its last
    /// steering step in customDouble. OnProjectileUpdate reads both to steer.
    /// </summary>
    public override void FireSpecial(Vector2 muzzlePosition, Vector2 muzzleForward, bool visible, EoSEntity target)
    {
        nProjectile p = this.CreateProjectile(muzzlePosition, muzzleForward, 0f);

        if (target != null)
        {
            p.ignoreTerrain = true;
            p.customEntity = target;
            p.customFloat = 2f;
            p.customInt = 15;
            p.customDouble = gc.system.Time;
        }
    }

    /// <summary>
    /// A projectile whose target is killed or has zero health is destroyed. Otherwise the velocity
    /// is lerped toward a speed of 15 aimed at the target, with t equal to twice the time since the
    /// last step. For example, 0.1 s gives t = 0.2, so the velocity moves a fifth of the way.
    /// Vector2.Lerp clamps t to 1, so a gap of 0.5 s or more snaps the velocity fully onto the
    /// target.
    /// </summary>
    protected override void OnProjectileUpdate(nProjectile projectile)
    {
        base.OnProjectileUpdate(projectile);

        if (projectile.customEntity != null)
        {
            if (projectile.customEntity._killed || projectile.customEntity.health == 0)
            {
                nProjectile.DestroyProjectile(projectile);
            }
            else
            {
                Vector2 newVel = (projectile.customEntity.pos - projectile.pos).normalized * 15f;
                projectile.vel = Vector2.Lerp(projectile.vel, newVel, (float)(gc.system.Time - projectile.customDouble) * 2f);
                // Storing the current time makes the next step measure only the time since this
                // one.
                projectile.customDouble = gc.system.Time;
            }
        }
    }
}
/// <summary>
/// A tool that fires direct-damage projectiles. Their speed comes from the same custom int as
/// CoreMissile, with a fallback of 50.
/// </summary>
[FactoryAttribute("Tools", "CoreRifle")]
public class CoreRifle : ComponentBasedTool
{
    public CoreRifle() : base()
    {
    }

    public override void OnEquip()
    {
        base.OnEquip();

        this.projectileVelocity = (float)this.data.GetCustomInt(f.S.A.jn(-1639522261));

        if (this.projectileVelocity == 0f)
            this.projectileVelocity = 50f;
    }

    protected override void Fire(Vector2 muzzlePosition, Vector2 muzzleForward)
    {
        // When consumeAmmoCheck returns true, the end sound plays before CheckAmmoEnergy runs.
        if (this.consumeAmmoCheck())
        {
            this.PlayEndSound();
        }

        this.CheckAmmoEnergy(muzzlePosition);

        if (this.isFiring)
        {
            this.PlayStartSound();

            this.toolRenderer.Fire();

            // Damage is recalculated from the stats on every shot and applied as direct health
            // damage.
            this.projectileConfig.healthDamageAmount = this.GetDamageRange((int)this.stats.damage, (int)this.stats.damageRange, true);

            this.projectileConfig.lightBrightness = 1f;
            this.projectileConfig.lightRadius = 3;

            // If the space in front is clear, the shot starts at the muzzle with a zero third
            // argument. If not, it starts at the pulled-back point, and the third argument is that
            // pull-back distance divided by the velocity. For example, muzzle.x 0.6 with a unit
            // forward vector and velocity 50 gives 0.012.
            if (this.IsWeaponAreaClear(muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzlePosition + muzzleForward))
            {
                this.CreateProjectile(muzzlePosition, muzzleForward, 0f);
            }
            else
            {
                this.CreateProjectile(
                    muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x, muzzleForward,
                    Vector2.Distance(muzzlePosition, muzzlePosition - muzzleForward * this.toolRenderer.muzzle.x) / this.projectileVelocity);
            }
        }
    }
}
/// <summary>
/// Lets threads wait until Signal has been called count times. Interlocked.Decrement makes the
/// count-down atomic, so exactly one caller sees zero and sets the event.
/// </summary>
public class CountDownLatch
{
    private int m_remain;
    private EventWaitHandle m_event;

    public CountDownLatch(int count)
    {
        Reset(count);
    }

    /// <summary>
    /// A negative count throws. Each call creates a new, unset ManualResetEvent, and a count of
    /// zero sets it at once, so Wait returns right away.
    /// </summary>
    public void Reset(int count)
    {
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }

        m_remain = count;
        m_event = new ManualResetEvent(false);

        if (m_remain == 0)
        {
            m_event.Set();
        }
    }

    public void Signal()
    {
        // The last thread to signal also sets the event.
        if (Interlocked.Decrement(ref m_remain) == 0)
            m_event.Set();
    }

    /// <summary>
    /// The event is a ManualResetEvent and nothing resets it, so once set it releases every current
    /// waiter and any later call to Wait.
    /// </summary>
    public void Wait()
    {
        m_event.WaitOne();
    }
}
/// <summary>
/// A creature whose movement comes from CrabWander and CrabAttack. Its public fields are the state
/// those two classes share.
/// </summary>
[FactoryAttribute("Creatures", "Crab")]
public class Crab : BaseCreature
{
    /// <summary>
    /// Stored by collideTerrain in either state. doExecute reads it to tell whether the crab is
    /// pressed against a wall.
    /// </summary>
    public TraceResult lastTrace;
    public Timer jumpTimer = new Timer(1.5);
    /// <summary>
    /// Summed from gc.system.tick while the last trace shows a horizontal collision. It goes back
    /// to zero when contact ends or the crab turns.
    /// </summary>
    public float wallGrindTime = 0f;
    public float speedVariation = 0f;
    /// <summary>
    /// Both speeds are filled in BaseCreature_OnInit from custom data or fallbacks, plus a random
    /// extra.
    /// </summary>
    public float CHASE_SPEED = 0f;
    public float WANDER_SPEED = 0f;
    public bool lastDirection = false;
    public Timer jumpSoundCoolDown = new Timer(1.2);
    /// <summary>
    /// Set on any frame off the ground and cleared on the first standing frame after that, which
    /// plays the landing sound exactly once.
    /// </summary>
    public bool hasJumped = false;
    public Timer attackSound = new Timer(1.5);
    public Timer footstepTimer = new Timer(0.2);

    public Crab() : base()
    {
    }

    public override void BaseCreature_OnInit()
    {
        this.targetFactionID = 1;
        this.scriptedEntity.mask = CollisionType.B;
        this.scriptedEntity.checkAgaints = CollisionType.Both;
        this.scriptedEntity.gravityFactor = 1f;
        this.scriptedEntity.maxVel = this.CreatureData.maxVel;

        // When getFloat returns false, the chase speed falls back to 20 and the wander speed to
        // 10. A random extra is then added: up to 15 for chase and up to 5 for wander, so the
        // defaults end up in [20,35) and [10,15).
        if (!this.scriptedEntity.data.customData.getFloat(f.S.A.jn(-1639524545), out CHASE_SPEED, CHASE_SPEED))
        {
            this.CHASE_SPEED = 20;
        }

        if (!this.scriptedEntity.data.customData.getFloat(f.S.A.jn(-1639514257), out WANDER_SPEED, WANDER_SPEED))
        {
            this.WANDER_SPEED = 10;
        }

        this.WANDER_SPEED += (float)BaseCreature.rand.NextDouble() * 5;
        this.CHASE_SPEED += (float)BaseCreature.rand.NextDouble() * 15;

        // The first direction is a random sign of the wander speed. Both states keep the direction
        // through Mathf.Sign of accel.x, which returns 1 for zero.
        this.scriptedEntity.accel.x = (BaseCreature.rand.NextDouble() > 0.5) ? -WANDER_SPEED : WANDER_SPEED;
        this.SetAnimation(f.S.A.jn(-1639519566));

        // The FSM enters CrabWander only when gc.net.IsClient is false.
        if (!gc.net.IsClient)
        {
            this.FSM.ChangeState(CrabWander.i);
        }
    }

    /// <summary>
    /// Contact with an entity of faction 1 plays the attack sound, at most once per 1.5 s timer.
    /// </summary>
    public override void BaseCreature_OnCheck(Entity other)
    {
        if (other.factionID == 1)
        {
            if (this.attackSound.expired())
            {
                this.attackSound.reset();
                this.PlaySound(f.S.A.jn(-1639524563), true);
            }
        }
    }

    /// <summary>
    /// While the crab is standing, a footstep sound plays each time the 0.2 s timer expires. The
    /// airborne flag is set before the landing check and base.BaseCreature_Update runs last.
    /// </summary>
    public override void BaseCreature_Update()
    {
        if (this.scriptedEntity.standing)
        {
            if (this.footstepTimer.expired())
            {
                this.footstepTimer.reset();
                this.PlaySound(f.S.A.jn(-1639524598), true);
            }
        }

        if (!this.scriptedEntity.standing)
        {
            hasJumped = true;
        }

        if (this.scriptedEntity.standing && hasJumped)
        {
            this.PlaySound(f.S.A.jn(-1639524503), true);
            hasJumped = false;
        }

        base.BaseCreature_Update();
    }

    public void forceJump(int jumpPower)
    {
        // Jumps in this code set vel.y to a negative value, so a positive jumpPower moves the crab
        // up.
        this.scriptedEntity.vel.y = -jumpPower;
    }

}
/// <summary>
/// The chase state, shared as the single instance i. Smaller y is treated as up, because jumps use
/// negative vel.y.
/// </summary>
public class CrabAttack : FState<BaseCreature>
{
    /// <summary>
    /// Compared against wall-grind time summed from gc.system.tick. PLAYER_OFFSET is how far above
    /// the crab the target must be before a jump is tried.
    /// </summary>
    const float MAX_WALL_TIME = 1f;
    const float PLAYER_OFFSET = 3f;

    public static CrabAttack i = new CrabAttack();

    public CrabAttack() : base()
    {
    }

    /// <summary>
    /// Keeps the current facing but switches the magnitude to CHASE_SPEED. It also clears wall time
    /// and sets a random jump delay below 2.
    /// </summary>
    public void doEnter(FSM<BaseCreature> fsm, Crab crab)
    {
        crab.scriptedEntity.accel.x = crab.CHASE_SPEED * Mathf.Sign(crab.scriptedEntity.accel.x);
        crab.wallGrindTime = 0f;
        crab.jumpTimer.set((float)BaseCreature.rand.NextDouble() * 2f);
    }

    /// <summary>
    /// Touching a wall sideways while standing makes the crab jump at once, with a power from
    /// TheJumpPower.
    /// </summary>
    public void collideTerrain(FSM<BaseCreature> fsm, Crab crab, TraceResult trace)
    {
        if (trace.collision.x && crab.scriptedEntity.standing)
        {
            crab.scriptedEntity.vel.y = -TheJumpPower(20, crab);
        }
        crab.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Crab crab)
    {
        // After MAX_WALL_TIME of wall contact, the crab reverses direction and the time starts
        // again from zero.
        if (crab.lastTrace.collision.x)
        {
            crab.wallGrindTime += gc.system.tick;

            if (crab.wallGrindTime >= MAX_WALL_TIME)
            {
                crab.scriptedEntity.accel.x = -crab.scriptedEntity.accel.x;
                crab.wallGrindTime = 0f;
            }
        }
        else
        {
            crab.wallGrindTime = 0f;

            if (crab.MostHated != null)
            {
                if (crab.scriptedEntity.standing)
                {
                    // Turns toward the target whenever the crab stands. When the x positions are
                    // equal, Mathf.Sign gives 1 and the crab moves right.
                    crab.scriptedEntity.accel.x = crab.CHASE_SPEED * Mathf.Sign(crab.MostHated.GetPosition().x - crab.scriptedEntity.pos.x);
                }

                if (crab.scriptedEntity.standing)
                {
                    // With the target more than 3 units above and the jump timer expired, the crab
                    // jumps with a 70% chance. The timer is set to a new random delay either way.
                    if (crab.MostHated.GetPosition().y < crab.scriptedEntity.pos.y - PLAYER_OFFSET && crab.jumpTimer.expired())
                    {
                        if (BaseCreature.rand.NextDouble() > 0.3)
                        {
                            crab.scriptedEntity.vel.y = -TheJumpPower(20, crab);
                        }
                        crab.jumpTimer.set((float)BaseCreature.rand.NextDouble() * 2f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Losing the target sends the crab back to wandering.
    /// </summary>
    public void OnHateChange(FSM<BaseCreature> fsm, Crab crab, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget == null)
        {
            fsm.ChangeState(CrabWander.i);
        }
    }

    public float TheJumpPower(float powerVariance, Crab crab)
    {
        // Returns the creature's jumpPower plus a random 0 to 20. For example, 30 gives a value in
        // [30,50).
        return crab.CreatureData.jumpPower + ((float)BaseCreature.rand.NextDouble() * 20);
    }
}
/// <summary>
/// Drives a ridden vehicle. Input sets the acceleration, the jump button either jumps on the ground
/// or runs a jetpack limited by charges, and energy drain, animation and sounds follow the
/// resulting motion.
/// </summary>
[FactoryAttribute("Vehicle", "CrabMount")]
public class CrabMount : ScriptedEntityBehaviour
{
    /// <summary>
    /// Jetpack state. wasPressed holds last frame's jump button, so a press and a release are each
    /// acted on only once.
    /// </summary>
    private bool jetPackOn = false;
    private Timer jetPackTimer = new Timer(0.1f);
    private float playerYOffset = 0f;
    private bool wasPressed = false;
    /// <summary>
    /// The time of the last standing frame. It is used to decide whether touching ground counts as
    /// a landing.
    /// </summary>
    private double lastStandingTime = 0.0;
    private SoundInstance jetPackSound;
    private Timer startSoundTimer = new Timer(3.0);
    private VehicleData vData;
    private bool playedFootstep = false;
    /// <summary>
    /// True while an extra 30 is added to the gravity factor during plain standing.
    /// </summary>
    private bool gravitySlopeModified = false;
    private SoundInstance runSound;
    /// <summary>
    /// The loop sound's base pitch and volume, captured when it starts in OnActivated. Speed
    /// scaling always starts from these values.
    /// </summary>
    private float runSoundPitch;
    private float runSoundVolume;

    public CrabMount() : base()
    {
    }

    public override void init()
    {
        Vehicle vehicle = this.scriptedEntity as Vehicle;
        vehicle.isMechanical = false;
        vehicle.isPlayerInFront = true;
        vehicle.mountedPlayerBounce = 15.151515f;
        vehicle.jetPackCharges = vehicle.maxJetPackCharges;
        vehicle.fallingDamageModifier = 1f;

        // vehicle.data is cast to VehicleData once here, and vData is read by every later method.
        this.vData = (VehicleData)vehicle.data;

        this.scriptedEntity.friction = vData.vehicleFriction;
        this.scriptedEntity.maxVel = vData.vehicleMaxVel;
        this.scriptedEntity.maxHealth = vData.maxHealth;
        this.scriptedEntity.maxEnergy = vData.maxEnergy;
        this.playerYOffset = vData.pilotOffset.y;
        this.scriptedEntity.gravityFactor = vData.gravityFactor;
    }

    public override void update()
    {
        Vehicle vehicle = this.scriptedEntity as Vehicle;
        string animation = f.S.A.jn(-1639517224);

        // Zero energy kills the vehicle, but the rest of this update still runs.
        if (vehicle.energy == 0)
        {
            vehicle.kill();
        }

        // Acceleration is rebuilt from zero on every update, so without input the vehicle has no
        // horizontal push. Holding left and right together cancels out.
        this.scriptedEntity.accel.x = 0f;
        this.scriptedEntity.accel.y = 0f;

        if (vehicle.energy > 0)
        {
            if (vehicle.mountedPlayer != null)
            {
                if (vehicle.moveLeft)
                {
                    this.scriptedEntity.accel.x -= vehicle.vehicleAccel.x;
                }

                if (vehicle.moveRight)
                {
                    this.scriptedEntity.accel.x += vehicle.vehicleAccel.x;
                }
            }

            // doing this to stop the "standing on air" bug
            if (this.scriptedEntity.accel.x == 0 && this.scriptedEntity.vel.y == 0 || ((this.scriptedEntity.accel.x > 0 && this.scriptedEntity.vel.x < 0) || (this.scriptedEntity.accel.x < 0 && this.scriptedEntity.vel.x > 0)))
            {
                this.scriptedEntity.vel.x = 0;
            }
        }

        //set jetpack state
        if (!vehicle.jumpAction && this.wasPressed)
        {
            this.jetPackOn = false;
        }

        // Gravity is raised by 30 only once while standing without the jetpack, and the flag stops
        // it from stacking. It goes back to the data value when the vehicle leaves the ground or
        // the jetpack starts.
        if (!this.gravitySlopeModified && vehicle.standing && !jetPackOn)
        {
            vehicle.gravityFactor += 30f;
            gravitySlopeModified = true;
        }

        if (gravitySlopeModified)
        {
            if (!vehicle.standing || jetPackOn)
            {
                vehicle.gravityFactor = vData.gravityFactor;
                gravitySlopeModified = false;
            }
        }

        // On a fresh press with charges left, the normal gravity comes back first. The vehicle
        // then jumps if it stands, or starts the jetpack if it is in the air.
        if (vehicle.jumpAction && !this.wasPressed && vehicle.jetPackCharges != 0)
        {
            if (gravitySlopeModified)
            {
                vehicle.gravityFactor = vData.gravityFactor;
                gravitySlopeModified = false;
            }

            if (vehicle.standing)
            {
                this.scriptedEntity.vel.y -= vehicle.jumpAccel;

                if (vData.jumpSound != string.Empty)
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jumpSound), this.scriptedEntity.pos);
            }
            else
            {
                this.jetPackOn = true;
            }
        }

        if (this.jetPackOn == true && vehicle.jetPackCharges == 0)
        {
            this.jetPackOn = false;
        }

        // Saved after every edge check, so the next update compares against this frame's button.
        this.wasPressed = vehicle.jumpAction;

        //calculate energy drain
        vehicle.currentEnergyDrain = 0;

        if (this.scriptedEntity.vel.x != 0)
        {
            vehicle.currentEnergyDrain += vehicle.runningFuelCost;
        }

        if (this.jetPackOn && vehicle.jetPackCharges > 0)
        {
            this.scriptedEntity.accel.y -= vehicle.jetPackAccel;
            vehicle.currentEnergyDrain += vehicle.jetPackFuelCost;
        }

        // Each 0.1 s tick adds a charge while standing below the maximum and removes one while the
        // jetpack is on. With a maximum of zero, the timer is pushed out to 300.
        if (this.jetPackTimer.expired())
        {
            this.jetPackTimer.reset();

            if (vehicle.standing && vehicle.jetPackCharges < vehicle.maxJetPackCharges)
            {
                vehicle.jetPackCharges += 1;
            }

            if (this.jetPackOn && vehicle.jetPackCharges > 0)
            {
                vehicle.jetPackCharges -= 1;
            }

            if (vehicle.maxJetPackCharges == 0)
            {
                this.jetPackTimer.set(300);
            }
        }

        // Later assignments win, so the jetpack animation beats airborne, airborne beats moving,
        // and moving beats the default.
        if (vehicle.vel.x != 0)
        {
            animation = f.S.A.jn(-1639518127);
        }

        if (!vehicle.standing)
        {
            animation = f.S.A.jn(-1639518137);
        }

        if (this.jetPackOn)
        {
            animation = f.S.A.jn(-1639518134);

            // The jetpack sound is started once, then follows the vehicle. It is stopped and
            // cleared when the jetpack turns off.
            if (jetPackSound == null)
            {
                jetPackSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.jetPackSound), scriptedEntity.pos);
            }
            else
            {
                jetPackSound.Position = vehicle.pos;
            }
        }
        else if (jetPackSound != null)
        {
            jetPackSound.Stop();
            jetPackSound = null;
        }

        // SetAnimation may change flipX, so the facing is saved and put back afterward.
        bool flipState = vehicle.currentAnim.flipX;

        vehicle.SetAnimation(animation);

        vehicle.currentAnim.flipX = flipState;

        if (runSound != null)
        {
            runSound.Position = scriptedEntity.pos;

            if (scriptedEntity.vel.x == 0)
            {
                // At rest, the loop sound plays at 75% of its base pitch and 50% of its base
                // volume. In motion, both scale by 1 plus the speed fraction, so half of maxVel.x
                // gives 1.5 times the base values.
                runSound.Pitch = runSoundPitch * 0.75f;
                runSound.Volume = runSoundVolume * 0.5f;
            }
            else
            {
                float speedScale = Mathf.Abs(scriptedEntity.vel.x / scriptedEntity.maxVel.x);
                runSound.Pitch = runSoundPitch + (runSoundPitch * speedScale);
                runSound.Volume = runSoundVolume + (runSoundVolume * speedScale);
            }
        }

        if (vehicle.standing)
        {
            // lastStandingTime is refreshed on every standing frame, so a landing sound plays only
            // after more than 0.5 s without ground. That includes the first standing frame when
            // lastStandingTime is still 0.
            if (gc.system.Time - this.lastStandingTime > 0.5 && vData.landSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.landSound), scriptedEntity.pos);
            }

            this.lastStandingTime = gc.system.Time;

            // A footstep plays once on each of animation frames 3 and 7 while the vehicle moves.
            // The flag clears on other frames so the next pass can play again.
            if (vehicle.currentAnim.frame == 3 || vehicle.currentAnim.frame == 7)
            {
                if (!this.playedFootstep && scriptedEntity.vel != Vector2.zero)
                {
                    this.playedFootstep = true;
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(f.S.A.jn(-1639524536)), this.scriptedEntity.pos);
                }
            }
            else
            {
                this.playedFootstep = false;
            }
        }
    }

    /// <summary>
    /// Plays the death sound if one is set and stops both looping sounds before the base kill
    /// logic.
    /// </summary>
    public override void onKill()
    {
        if (vData.deathSound != string.Empty)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.deathSound), scriptedEntity.pos);
        }

        if (runSound != null)
            runSound.Stop();

        if (jetPackSound != null)
            jetPackSound.Stop();

        base.onKill();
    }

    public override void receiveDamage(DamageType damageType, int amount, Entity from)
    {
        // Next(0,4) returns 0 to 3 and only 0 passes, so an impact sound plays on about one hit in
        // four.
        if (vData.impactSound != string.Empty && scriptedEntity.random.Next(0, 4) < 1)
        {
            gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.impactSound), scriptedEntity.pos);
        }

        base.receiveDamage(damageType, amount, from);
    }

    /// <summary>
    /// If a player is already mounted, this activation stops the loop sound and plays the end
    /// sound. If not, it starts the looping run sound once, saves its pitch and volume, and plays
    /// the start sound.
    /// </summary>
    public override void OnActivated(PlayerEntity activator)
    {
        Vehicle v = (Vehicle)this.scriptedEntity;

        if (v.mountedPlayer != null)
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
            if (runSound == null && vData.loopSound != string.Empty)
            {
                runSound = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(vData.loopSound), scriptedEntity.pos);
                runSound.loop = true;

                runSoundPitch = runSound.Pitch;
                runSoundVolume = runSound.Volume;
            }

            if (vData.startSound != string.Empty)
            {
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(((VehicleData)v.data).startSound), scriptedEntity.pos);
            }
        }
    }
}
/// <summary>
/// The roaming state, shared as the single instance i. It turns at walls and switches to CrabAttack
/// when a target appears.
/// </summary>
public class CrabWander : FState<BaseCreature>
{
    const float MAX_WALL_TIME = 2f;
    public static CrabWander i = new CrabWander();

    public CrabWander() : base()
    {
    }

    /// <summary>
    /// Keeps the current facing at wander speed and clears wall time.
    /// </summary>
    public void doEnter(FSM<BaseCreature> fsm, Crab crab)
    {
        crab.scriptedEntity.accel.x = crab.WANDER_SPEED * Mathf.Sign(crab.scriptedEntity.accel.x);
        crab.wallGrindTime = 0f;
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Crab crab, TraceResult trace)
    {
        // At a wall while standing, the crab jumps with an 80% chance (NextDouble > 0.2), using
        // the plain jumpPower.
        if (trace.collision.x && crab.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2)
        {
            crab.scriptedEntity.vel.y = -crab.CreatureData.jumpPower;
        }

        crab.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Crab crab)
    {
        if (crab.lastTrace.collision.x)
        {
            crab.wallGrindTime += gc.system.tick;

            // After 2 of wall contact, each call has a 50% chance to turn. Without a turn the time
            // keeps growing, so the chance is taken again on later calls.
            if (crab.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5)
            {
                crab.scriptedEntity.accel.x = crab.WANDER_SPEED * -Mathf.Sign(crab.scriptedEntity.accel.x);
                crab.wallGrindTime = 0f;
            }
        }
        else
        {
            crab.wallGrindTime = 0f;
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Crab crab, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            fsm.ChangeState(CrabAttack.i);
        }
    }
}
/// <summary>
/// Start and Update are empty, so this component adds no behaviour of its own.
/// </summary>
public class CraftBench : UnityEngine.MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
/// <summary>
/// A Sack created with 64 passed to its base. It crafts items into itself and keeps the selected
/// schematic.
/// </summary>
public class CraftHopper : Sack
{
    public SchematicData selectedSchematic;

    public CraftHopper() : base(64)
    {
    }

    /// <summary>
    /// Looks up the schematic's result and returns null if it is missing. Otherwise it queues the
    /// event record and lets the result data's craftItem build count items into this hopper.
    /// </summary>
    public Item CraftItem(int count, SchematicData data)
    {
        TangibleData tData = EGame.i.getDatabase().getTangible<TangibleData>(data.result);

        if (tData == null)
        {
            return null;
        }

        if (data != null)
        {
            // The event is recorded through a message run on Threads.Main, not on the calling
            // thread. The string is a looked-up prefix followed by the schematic guid.
            ThreadEvents.AddThreadMessage(Threads.Main, delegate (ThreadMessage msg)
            {
                EGame.i.RecordEvent(f.S.A.jn(-1639524457) + data.guid);
            });
        }
        return tData.craftItem(count, data, this);
    }
}
[FactoryAttribute("Placeables", "Crafting")]
public class Crafting : PlaceableScript
{
    public Crafting() : base()
    {
    }

    /// <summary>
    /// Can be activated only while the placeable is powered.
    /// </summary>
    public override bool CanActivate()
    {
        return this.placeable.IsPowered();
    }

    public override void OnActivate(PlayerEntity activator)
    {
        base.OnActivate(activator);

        // Only the local player's activation fires the UI event.
        if (EGame.i.getLocalPlayer() == activator)
        {
            UIManager.v.TriggerEvent(f.S.A.jn(-1639524474), f.S.A.jn(-1639524364));
        }
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        if (this.placeable.data.recoverable)
        {
            return true;
        }

        return false;
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // string.Empty.Equals is false for null as well, so a null powerNodeGUID also shows the
        // warning, as long as the local player placed it.
        if (!string.Empty.Equals(this.placeable.data.powerNodeGUID) && placer == EGame.i.getLocalPlayer())
        {
            BannerTextUIAPI.AddWarningBannerText(this.placeable.data.name + f.S.A.jn(-1639517254));
        }
    }
}
[FactoryAttribute("Actions", "CraftKitAction")]
public class CraftKitAction : Action
{
    public CraftKitAction() : base()
    {
    }

    /// <summary>
    /// Activation always succeeds and does nothing else.
    /// </summary>
    public override bool OnActivate()
    {
        return true;
    }
}
/// <summary>
/// A quest to craft set counts of each goal's schematic result, optionally within a time limit. The
/// arrays run in parallel, one entry per goal, and a timeLeft of -1 means no limit.
/// </summary>
[FactoryAttribute("Quests", "CraftListQuest")]
public class CraftListQuest : QuestScript
{
    int[] required;
    int[] completed;
    string[] itemNames;
    string[] itemGUIDs;
    float timeLeft = -1;
    Timer updateTimer = new Timer(1);

    System.Random random = new System.Random();

    /// <summary>
    /// Adds timeLeft seconds to the start of today and formats the result with a looked-up format
    /// string. For example, 125 seconds gives a time of 0:02:05.
    /// </summary>
    public string Time
    {
        get
        {
            TimeSpan ts = TimeSpan.FromSeconds(timeLeft);
            DateTime dateTime = DateTime.Today.Add(ts);
            return dateTime.ToString(f.S.A.jn(-1639516557));
        }
    }

    /// <summary>
    /// Kept in customData, which OnLoaded reads to put a failed quest back in the Failed state.
    /// </summary>
    public bool Failed
    {
        get
        {
            bool result = false;
            customData.get(f.S.A.jn(-1639516388), out result);
            return result;
        }
        set
        {
            customData.set(f.S.A.jn(-1639516388), value);
        }
    }

    public CraftListQuest() : base()
    {
    }

    public override void OnAdded(Quest quest)
    {
        GoalSetup(quest);
    }

    public override void OnLoaded(Quest quest)
    {
        if (gc.net.IsClient) return;

        if (Failed)
        {
            quest.SetState(QuestState.Failed);
            return;
        }
    }

    /// <summary>
    /// Finds the goal whose guid matches the crafted schematic. When gc.net.IsClient is true, it
    /// sends a message of byte 4, the goal index and the new total. Otherwise it applies the total
    /// directly. It returns true in every case, so crafting goes ahead.
    /// </summary>
    public override bool OnValidateCraft(Quest quest, SchematicData schemData, int count)
    {
        for (int i = 0; i < completed.Length; i++)
        {
            if (schemData.guid == quest.data.goals[i].guid)
            {
                if (gc.net.IsClient)
                {
                    Lidgren.Network.NetOutgoingMessage msg = gc.net.CreateMessage((byte)0);
                    msg.Write((byte)4);
                    msg.Write((byte)i);
                    msg.Write((byte)(completed[i] + count));
                    quest.info.SendSubjectMessage(quest, false, msg);
                    return true;
                }
                else
                {
                    CraftedItem(quest, i, completed[i] + count);
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Reads a goal index and an amount, one byte each, and applies them as that goal's new total.
    /// </summary>
    public override void OnReceiveMessage(Quest quest, Lidgren.Network.NetIncomingMessage msg)
    {
        int goal = msg.ReadByte();
        int amount = msg.ReadByte();

        CraftedItem(quest, goal, amount);
    }

    /// <summary>
    /// Setup runs lazily until it succeeds. When gc.net.IsClient is true, the update stops there.
    /// Completion is checked on every update, and timed quests lose one second each time the 1 s
    /// timer expires, failing and being marked for removal at zero.
    /// </summary>
    public override void OnUpdate(Quest quest)
    {
        if (itemGUIDs == null)
        {
            GoalSetup(quest);
            if (itemGUIDs == null) return;
        }

        if (gc.net.IsClient) return;

        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed) return;

        CheckComplete(quest);

        if (timeLeft < 0) return;

        if (updateTimer.expired())
        {
            updateTimer.reset();

            timeLeft--;
            UpdateGoals(quest);

            if (timeLeft <= 0)
            {
                quest.SetState(QuestState.Failed);

                quest.markToRemove = true;
            }
        }

    }

    void GoalSetup(Quest quest)
    {
        if (quest.data.goals == null)
        {
            Debug.Log(f.S.A.jn(-1639524370));
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        required = new int[quest.data.goals.Length];
        completed = new int[quest.data.goals.Length];
        itemNames = new string[quest.data.goals.Length];
        itemGUIDs = new string[quest.data.goals.Length];

        int windowSeconds = 0;
        // getInt uses -1 as its default. When it returns false, the quest has no time limit and
        // the update timer is pushed far out.
        if (quest.data.customData.getInt(f.S.A.jn(-1639516490), out windowSeconds, -1))
        {
            timeLeft = windowSeconds;
        }
        else
        {
            timeLeft = -1;
            updateTimer.set(10000);
        }

        for (int i = 0; i < completed.Length; i++)
        {
            SchematicData schemData = EGame.i.getDatabase().getTangible<SchematicData>(quest.data.goals[i].guid);

            if (schemData == null)
            {
                Debug.Log(f.S.A.jn(-1639525325));
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
                return;
            }

            Item item = new Item()
            {
                TangibleGUID = schemData.result,
                Charges = 1
            };

            if (item == null)
            {
                Debug.Log(f.S.A.jn(-1639525369));
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
                return;
            }

            required[i] = quest.data.goals[i].count;
            itemGUIDs[i] = item.TangibleGUID;
            itemNames[i] = item.getTangibleData().name;
            // Progress is restored per goal from customData under a key prefix plus the goal
            // index, and a missing key starts at 0.
            if (!quest.customData.get<int>(f.S.A.jn(-1639525270) + i, out completed[i]))
            {
                completed[i] = 0;
            }
        }

        if (gc.net.IsClient) return;

        UpdateGoals(quest);

        CheckComplete(quest);
    }

    /// <summary>
    /// Sets an absolute total, not an increment, clamped to the required count. For example, with 5
    /// required, an amount of 7 is stored as 5. An index past the arrays is ignored.
    /// </summary>
    void CraftedItem(Quest quest, int goal, int amount)
    {
        if (goal >= completed.Length) return;

        completed[goal] = amount;
        if (completed[goal] > required[goal])
        {
            completed[goal] = required[goal];
        }

        quest.customData.set(f.S.A.jn(-1639525270) + goal, completed[goal]);
        UpdateGoals(quest);
    }

    /// <summary>
    /// A timed quest uses goal slot 0 for the countdown, which shifts the item goals up by one.
    /// With two goals, the timer takes slot 0 and the goals take slots 1 and 2.
    /// </summary>
    void UpdateGoals(Quest quest)
    {
        int offset = 0;

        if (timeLeft > -1)
        {
            quest.SetGoalInfo(offset, string.Format(f.S.A.jn(-1639516506), Time), true);
            offset += 1;
        }

        for (int i = 0; i < completed.Length; i++)
        {
            quest.SetGoalInfo(offset, string.Format(f.S.A.jn(-1639525286), completed[i], required[i], itemNames[i]), completed[i] >= required[i]);
            offset += 1;
        }
    }
    void CheckComplete(Quest quest)
    {
        if (gc.net.IsClient) return;

        bool complete = true;

        // An empty goal list leaves complete true, so the quest completes at once.
        for (int i = 0; i < completed.Length && complete; i++)
        {
            if (completed[i] < required[i])
            {
                complete = false;
            }
        }

        if (complete)
        {
            string takeResource = string.Empty;
            quest.data.customData.getString(f.S.A.jn(-1639529411), out takeResource, string.Empty);

            // When the take-resource setting matches the looked-up value, every item is checked
            // before any is removed. The first shortfall shows a warning and returns without
            // completing, so the check repeats on the next update.
            if (takeResource == f.S.A.jn(-1639519470))
            {
                for (int i = 0; i < itemGUIDs.Length; i++)
                {
                    int total = quest.owner.Container.inventory.getTotal(itemGUIDs[i]);
                    if (total < required[i])
                    {
                        BannerTextUIAPI.AddWarningBannerText(f.S.A.jn(-1639525198) + itemNames[i]);
                        return;
                    }
                }

                for (int i = 0; i < itemGUIDs.Length; i++)
                {
                    quest.owner.Container.inventory.RemoveCharge(itemGUIDs[i], required[i]);
                }
            }

            quest.SetState(QuestState.Complete);
        }
    }
}
/// <summary>
/// A quest that compares the player's inventory against a schematic's requirements, merged by type.
/// It shows up to eight goals and completes once all are met and the 5 s delay has passed.
/// </summary>
[FactoryAttribute("Quests", "CraftQuest")]
public class CraftQuest : QuestScript
{
    List<CraftRequirement> requirements = new List<CraftRequirement>();

    /// <summary>
    /// One entry per merged requirement, holding how much of each is held, capped at the amount
    /// needed.
    /// </summary>
    int[] resourceTotals;
    bool foundAll = false;
    bool dirty = false;

    Timer recheckTimer = new Timer(2);
    Timer completeDelay = new Timer(5);

    string itemName = string.Empty;

    public string SchemGUID
    {
        get
        {
            string guid = string.Empty;
            customData.get(f.S.A.jn(-1639525220), out guid);
            return guid;
        }
        set
        {
            customData.set(f.S.A.jn(-1639525220), value);
        }
    }

    public CraftQuest() : base()
    {
    }

    /// <summary>
    /// A loaded quest of this kind is failed and removed at once.
    /// </summary>
    public override void OnLoaded(Quest quest)
    {
        quest.SetState(QuestState.Failed);
        quest.markToRemove = true;
    }

    public override void OnUpdate(Quest quest)
    {
        // Pausing after the delay expires makes this refresh run only once, and NewSetGoals can
        // complete the quest from then on.
        if (completeDelay.expired() && !completeDelay.isPaused())
        {
            CalculateTotals(quest);
            NewSetGoals(quest);
            completeDelay.pause();
        }

        // The recheck timer marks the totals dirty once, then pauses. Dirty totals are
        // recalculated only while some requirement is still unmet.
        if (!recheckTimer.isPaused() && recheckTimer.expired())
        {
            dirty = true;
            recheckTimer.pause();
        }

        if (dirty && !foundAll)
        {
            dirty = false;
            recheckTimer.reset();
            CalculateTotals(quest);
            NewSetGoals(quest);
        }
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
    {
        // Only a received item marks the totals dirty, and only for an active quest that has
        // requirements.
        if (quest.State != QuestState.Active || requirements.Count == 0) return;

        switch (evt)
        {
            case QuestGameEvent.ReceivedItem:
                dirty = true;
                break;
        }
    }

    public void SchemSetup(Quest quest, string newSchem = "")
    {
        // An empty argument selects a looked-up fallback GUID. If the schematic is missing, the
        // method logs and returns with the requirements left unchanged.
        if (newSchem != string.Empty)
        {
            this.SchemGUID = newSchem;
        }
        else
        {
            this.SchemGUID = f.S.A.jn(-1639525236);
        }

        SchematicData schem = EGame.i.getDatabase().getTangible<SchematicData>(SchemGUID);

        if (schem == null)
        {
            Debug.Log(f.S.A.jn(-1639525152));
            return;
        }
        Item item = new Item()
        {
            TangibleGUID = schem.result,
            Charges = 1
        };
        itemName = item.getTangibleData().name;

        requirements.Clear();

        for (int i = 0; i < schem.requirements.Length; i++)
        {
            AddRequirement(schem.requirements[i]);
        }

        // Sized after merging, so it matches the list of merged requirements.
        resourceTotals = new int[requirements.Count];

        CalculateTotals(quest);
        NewSetGoals(quest);
    }

    /// <summary>
    /// Folds every existing entry of the same type into r, then adds r at the end. For example, an
    /// existing X:2 plus a new X:3 becomes a single X:5. Entries are removed after the loop so the
    /// list is not changed while it is being scanned.
    /// </summary>
    private void AddRequirement(CraftRequirement r)
    {
        List<CraftRequirement> toRemove = new List<CraftRequirement>();
        for (int i = 0; i < requirements.Count; i++)
        {
            if (r.type == requirements[i].type)
            {
                r.amount += requirements[i].amount;
                toRemove.Add(requirements[i]);
            }
        }

        for (int i = 0; i < toRemove.Count; i++)
        {
            requirements.Remove(toRemove[i]);
        }

        requirements.Add(r);
    }

    private void CalculateTotals(Quest quest)
    {
        foundAll = true;

        for (int i = 0; i < requirements.Count; i++)
        {
            // Capped at the required amount. For example, holding 7 against 5 needed stores 5, so
            // the totals never show more than the goal.
            resourceTotals[i] = Mathf.Min(quest.owner.Container.inventory.getHighestCountOfResource(requirements[i].type), requirements[i].amount);
            if (resourceTotals[i] < requirements[i].amount)
            {
                foundAll = false;
            }
        }
    }

    private void NewSetGoals(Quest quest)
    {
        string testType;

        bool found = true;

        // Fills at most eight goal slots, and the shown type is the text after the last '/'; for
        // example, "a/b/c" is shown as "c". Only those goals decide completion, together with the
        // expired delay.
        for (int i = 0; i < requirements.Count && i < 8; ++i)
        {
            testType = requirements[i].type;

            if (testType.LastIndexOf('/') != -1)
            {
                testType = testType.Substring(testType.LastIndexOf('/') + 1);
            }

            quest.SetGoalInfo(i, string.Format(f.S.A.jn(-1639525169), resourceTotals[i], requirements[i].amount, testType), resourceTotals[i] >= requirements[i].amount);

            if (resourceTotals[i] < requirements[i].amount)
            {
                found = false;
            }
        }
        
        if(found && completeDelay.expired())
            quest.SetState(QuestState.Complete);
    }
}
