/*
 * Drives a hostile rocket-pack creature through a state machine. The wander and pursue states
 * brake it, wait on wanderTimer, then choose a walk or a rocket jump. The jump, walk and fire
 * states hand control back to pursue when a most-hated target exists, or to wander otherwise. A
 * global state runs alongside: it raycasts ahead for players, adds hate, and switches into the
 * fire state when fireRate allows. The creature class holds what the states share: the chosen jump
 * preset and direction, the active jump, timers, a raycast buffer, and physics values saved while
 * firing.
 */
using UnityEngine;
[Factory("Creatures", "RocketPenguin")]
public class RocketPenguin : BaseCreature
{
    /// <summary>
    /// Jump in progress, built by UseRocketPack; null means no jump, which is how the jump and fire
    /// states decide the flight is over and a new state may be chosen.
    /// </summary>
    public JumpSetting jumpSetting;
    /// <summary>
    /// Setting of the last jump that ran out, recorded by the jump state just before StopRocketJump
    /// clears jumpSetting.
    /// </summary>
    public JumpSetting jumpLastSetting;
    /// <summary>
    /// Index into jumpSettings, 0 to 2, chosen by the wander, pursue and walk states before they
    /// enter the jump state.
    /// </summary>
    public int jumpSelection;
    /// <summary>
    /// 1 or -1; 1 gives flipX true, which is also the side PenguinFire shoots toward and the side
    /// the global raycast looks along.
    /// </summary>
    public float directionSelect;

    /// <summary>
    /// Set when a shot fires on an attack frame, so repeated callbacks for that frame fire only
    /// once; cleared on the animation's last handled frame.
    /// </summary>
    public bool attackLock;

    /// <summary>
    /// Three presets, from short to long. A field initializer can only reach static members, so
    /// rand is shared, and its jitter is rolled once per penguin: forwardPower 8 + Next(-2, 3)
    /// gives 6 to 10, and jumpPower 20 + Next(-5, 5) gives 15 to 24.
    /// </summary>
    private JumpSetting[] jumpSettings = new JumpSetting[] { 
        new JumpSetting(){
            maxVel = new Vector2(10f, 50f),
            forwardPower = 8 + rand.Next(-2, 3),
            jumpPower = 20 + rand.Next(-5, 5)
        },
        new JumpSetting(){
            maxVel = new Vector2(10f, 50f),
            forwardPower = 12 + rand.Next(-2, 3),
            jumpPower = 30 + rand.Next(-5, 5)
        },
        new JumpSetting(){
            maxVel =new Vector2(13f, 50f), 
            forwardPower = 13 + rand.Next(-2, 3), 
            jumpPower = 35 + rand.Next(-5, 5)
        }
    };

    /// <summary>
    /// Unit vector toward the target, set by pursue before walking; zero tells the walk state to
    /// pick a random side.
    /// </summary>
    public Vector2 enemyDirection = Vector2.zero;

    /// <summary>
    /// Pause spent standing in wander or pursue before the next choice is made.
    /// </summary>
    public Timer wanderTimer = new Timer(0.5);
    public Timer jumpBuffer = new Timer(1.5);
    /// <summary>
    /// How long a walk lasts before the walk state chooses again.
    /// </summary>
    public Timer walkTimer = new Timer(3);
    public Timer squawkTimer = new Timer(2);

    /// <summary>
    /// Reused hit buffer for the global raycast, holding at most 16 entities and read up to the
    /// first null.
    /// </summary>
    public Entity[] raycastEntities = new Entity[16];

    /// <summary>
    /// Minimum gap between shots started by the global attack state.
    /// </summary>
    public Timer fireRate = new Timer(1);

    /// <summary>
    /// Captured on entering the fire state, which zeroes these to hold the penguin still while it
    /// shoots; AirAttack restores accel and maxVel from here.
    /// </summary>
    public Vector2 savedVecloity = Vector2.zero;
    public Vector2 savedAcceleration = Vector2.zero;
    public Vector2 savedMaxVel = Vector2.zero;

    public override void BaseCreature_OnInit()
    {
        targetFactionID = (int)Faction.Player;
        scriptedEntity.nearEntityRange = 0.01f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = new Vector2(8f, 20f);

        SetAnimation("StandHigh");
        PlayLoop("RocketPack");
        
        UpdateDirection((rand.NextDouble() > 0.5) ? 1 : -1);

        // Only a non-client starts the state machine, with wander as the first state and the
        // attack check as the global state running beside it.
        if (!gc.net.IsClient)
        {
            FSM.ChangeState(RocketPenguinWanderChoice.i);
            FSM.SetGlobalState(RocketPenguinGlobalAttack.i);
        }

        base.BaseCreature_OnInit();
    }

    public override void BaseCreature_Update()
    {
        if (squawkTimer.expired())
        {
            squawkTimer.reset();
            squawkTimer.randomize();
            PlaySound("RocketPack", true);
        }
    }

    public void StopRocketJump()
    {
        // Ends a jump. The horizontal cap returns to 13, and clearing jumpSetting is the signal
        // that the jump and fire states wait for before choosing a new state.
        scriptedEntity.maxVel = new Vector2(13f, 20f);
        jumpSetting = null;
        StopLoop("RocketPackBoost");
        PlaySound("RocketPackStop", true);
    }

    public void UpdateDirection(float direction)
    {
        // Any value other than exactly 1, including 0, leaves flipX false and faces negative x.
        if (direction == 1f)
        {
            scriptedEntity.currentAnim.flipX = true;
            return;
        }
        scriptedEntity.currentAnim.flipX = false;

    }

    public void UseRocketPack(int jumpTypeIndex, float direction)
    {
        // Launches only from the ground, and not while the current jump reports it is blocked; in
        // either case jumpSetting is left as it was.
        if (!scriptedEntity.standing)
        {
            return;
        }
        if(jumpSetting != null && jumpSetting.IsBlocked())
        {
            return;
        }
        // Builds a fresh setting instead of using the preset, so the preset stays unchanged and
        // each launch adds its own jitter on top. Preset 0, with forwardPower 6 to 10, ends at 4
        // to 12.
        JumpSetting baseSetting = jumpSettings[jumpTypeIndex];
        jumpSetting = new JumpSetting(){
            maxVel = baseSetting.maxVel,
            forwardPower = baseSetting.forwardPower + rand.Next(-2, 3),
            jumpPower = baseSetting.jumpPower + rand.Next(-5, 5)
        };
        jumpSetting.direction = direction;
        jumpSetting.set(scriptedEntity);
        SetAnimation("StandTall");
        PlaySound("RocketPackStart", true);
        PlayLoop("RocketPackBoost");
    }

    
    public void PenguinFire()
    {

        Vector2 position = scriptedEntity.pos;
        // The shot leaves one unit above the entity position and travels along the facing given by
        // flipX.
        position.y++;
        ProjectileConfig projectileConfig = new ProjectileConfig {
            position = position,
            muzzleForward = new Vector2(scriptedEntity.currentAnim.flipX ? 1 : -1, 0),
            fireSpeed = 20f,
            maxLifeTime = 5f,
            brightness = 0.23f,
            lightRadius = 5f
        };
        FireProjectile(EGame.i.getDatabase().getTangible<ProjectileData>("Ammos/GreenPlasmaEnergy"), projectileConfig);
    }
}


/// <summary>
/// Shooting state: it freezes the penguin, plays a ground or air attack animation, fires on a fixed
/// frame, and hands control on from animation-frame callbacks.
/// </summary>
public class RocketPenguinFire : FState<BaseCreature>
{
    public static RocketPenguinFire i = new RocketPenguinFire();
    public void doEnter(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        entity.UpdateDirection(entity.directionSelect);
        
        // Velocity, acceleration and the velocity cap are saved and zeroed so the penguin hangs in
        // place; in the air, gravity is also turned off.
        entity.savedVecloity = entity.scriptedEntity.vel;
        entity.scriptedEntity.vel = Vector2.zero;
        entity.savedAcceleration = entity.scriptedEntity.accel;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.savedMaxVel = entity.scriptedEntity.maxVel;
        entity.scriptedEntity.maxVel = new Vector2(0f, 0f);

        if (!entity.scriptedEntity.standing)
        {
            entity.SetAnimation("AirAttack");
            entity.scriptedEntity.gravityFactor = 0f;

        }else
        {
            entity.SetAnimation("StandAttack");
        }
    }
    public void OnAnimationFrame(FSM<BaseCreature> fsm, RocketPenguin entity, string AnimationName, int frame, int loopcount)
    {
        // StandTall is reached after an air shot. The state stays here until the jump ends and the
        // penguin lands, then chooses pursue or wander.
        if(AnimationName == "StandTall")
        {
            if(entity.jumpSetting != null && !entity.jumpSetting.IsJumping())
            {
                entity.StopRocketJump();
            }
            if(entity.scriptedEntity.standing && entity.jumpSetting == null)
            {
                if(entity.MostHated != null)
                {
                    fsm.ChangeState(RocketPenguinPursueChoice.i);
                }else
                {
                    fsm.ChangeState(RocketPenguinWanderChoice.i);
                }
            }
        }

        if (AnimationName == "AirAttack")
        {
            // Fires on frame 5. Frame 7 gives back gravity, accel and maxVel and moves to
            // StandTall, so the penguin falls again.
            if(frame == 5 && !entity.attackLock)
            {
                entity.attackLock = true;
                entity.PenguinFire();
            }
            if (frame == 7)
            {
                entity.attackLock = false;
                entity.scriptedEntity.gravityFactor = 1f;
                entity.scriptedEntity.maxVel = entity.savedMaxVel;
                entity.scriptedEntity.accel = entity.savedAcceleration;
                entity.SetAnimation("StandTall");
            }
        }

        // Ground shot: it fires on frame 6 and leaves on frame 8. Accel and maxVel are not
        // restored here because pursue and wander set their own on entry.
        if (AnimationName == "StandAttack")
        {
            if (frame == 6 && !entity.attackLock)
            {
                entity.attackLock = true;
                entity.PenguinFire();
            }
            if (frame == 8)
            {
                entity.attackLock = false;
                entity.SetAnimation("StandHigh");
                if (entity.MostHated != null)
                {
                    fsm.ChangeState(RocketPenguinPursueChoice.i);
                }
                else
                {
                    fsm.ChangeState(RocketPenguinWanderChoice.i);
                }

            }
        }
    }
}

/// <summary>
/// Global state run beside the current state: it looks 17 units ahead for players and starts the
/// fire state.
/// </summary>
public class RocketPenguinGlobalAttack : FState<BaseCreature>
{
    public static RocketPenguinGlobalAttack i = new RocketPenguinGlobalAttack();

    public void doExecute(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        if(entity.scriptedEntity.EOSWorld == null)
        {
            return;
        }
        // Skipped while firing, so an attack in progress is not restarted.
        if (fsm.CurrentState != RocketPenguinFire.i)
        {
            EdgeDynamicWorld world = entity.scriptedEntity.EOSWorld;
            // The ray starts half a unit up and across from pos and runs 17 units in the facing
            // direction; the penguin's own entity is passed to the call.
            int hits = world.raycastEntities(entity.scriptedEntity.pos.x + .5f, entity.scriptedEntity.pos.y + .5f, entity.scriptedEntity.currentAnim.flipX ? 17 : -17, 0, entity.scriptedEntity, ref entity.raycastEntities);
            if (hits != 0)
            {
                foreach (Entity e in entity.raycastEntities)
                {
                    if (e == null)
                    {
                        break;
                    }
                    // Each player on the ray adds 0.5 hate. A shot starts only if fireRate has run
                    // out, and the timer is reset there before changing state.
                    if (e.factionID == (int)Faction.Player)
                    {
                        entity.AddHate((IAggroTarget)e, .5f);
                        if (entity.fireRate.expired())
                        {
                            entity.fireRate.reset();
                            fsm.ChangeState(RocketPenguinFire.i);
                        }

                    }

                }
            }
        }
    }
}


/// <summary>
/// Rocket jump state: it launches with the chosen preset and direction, ends the jump when the
/// setting stops jumping, and brakes on landing.
/// </summary>
public class RocketPenguinJump : FState<BaseCreature>
{
    public static RocketPenguinJump i = new RocketPenguinJump();
    public void doEnter(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        // If the penguin is airborne, UseRocketPack does nothing; with jumpSetting null, this
        // state then just waits to land and leaves.
        entity.UseRocketPack(entity.jumpSelection, entity.directionSelect);
        entity.jumpBuffer.reset();
        entity.SetAnimation("StandTall");
    }

    public void doExecute(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        // Once the setting reports the jump is over, it is remembered in jumpLastSetting and
        // cleared.
        if(entity.jumpSetting != null && !entity.jumpSetting.IsJumping())
        {
            entity.jumpLastSetting = entity.jumpSetting;
            entity.StopRocketJump();
        }

        // While standing, the penguin faces the chosen direction and stops sliding, with
        // horizontal speed capped at 0.
        if (entity.scriptedEntity.standing)
        {
            entity.SetAnimation("StandHigh");
            entity.UpdateDirection(entity.directionSelect);
            entity.scriptedEntity.vel = Vector2.zero;
            entity.scriptedEntity.accel = Vector2.zero;
            entity.scriptedEntity.maxVel = new Vector2(0f, 20f);
        }

        if(entity.scriptedEntity.standing && entity.jumpSetting == null)
        {
            if (entity.MostHated != null)
            {
                fsm.ChangeState(RocketPenguinPursueChoice.i);
            }
            else
            {
                fsm.ChangeState(RocketPenguinWanderChoice.i);
            }
        }
    }
}

/// <summary>
/// Picks the next move against MostHated by distance, after standing for wanderTimer.
/// </summary>
public class RocketPenguinPursueChoice : FState<BaseCreature>
{
    public static RocketPenguinPursueChoice i = new RocketPenguinPursueChoice();

    public void doEnter(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        // Same braking as wander: motion is zeroed and the horizontal cap is 0 while deciding.
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0f, 20f);
        entity.SetAnimation("StandHigh");
        entity.wanderTimer.reset();
    }

    public void doExecute(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        if (entity.MostHated != null)
        {
            if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
            {
                // _direction points from the target to the penguin, so a negative x means the
                // target lies toward positive x and directionSelect becomes 1. Example: penguin at
                // (0,0), target at (12,0). _direction is (-1,0), and distance 12 fails the 20
                // check but passes 10, giving preset 1 toward +x.
                Vector2 _direction = (entity.scriptedEntity.pos - entity.MostHated.GetPosition()).normalized;
                if (distanceCheck(20f, entity))
                {
                    entity.jumpSelection = 2;
                    entity.directionSelect = (_direction.x <= -0.1f) ? 1 : -1;
                    fsm.ChangeState(RocketPenguinJump.i);
                    return;
                }
                if (distanceCheck(10f, entity))
                {
                    entity.jumpSelection = 1;
                    entity.directionSelect = (_direction.x <= -0.1f) ? 1 : -1;
                    fsm.ChangeState(RocketPenguinJump.i);
                    return;
                }

                
                // Between 5 and 10 units, a coin flip chooses between a short jump and a walk
                // toward the target.
                if (distanceCheck(5f, entity))
                {
                    if (BaseCreature.rand.NextDouble() > 0.5 && entity.scriptedEntity.standing)
                    {
                        entity.jumpSelection = 0;
                        entity.directionSelect = (_direction.x <= -0.1f) ? 1 : -1;
                        fsm.ChangeState(RocketPenguinJump.i);
                    }
                    else
                    {
                        entity.enemyDirection = (entity.MostHated.GetPosition() - entity.scriptedEntity.pos).normalized;
                        fsm.ChangeState(RocketPenguinWalk.i);
                    }
                    return;
                }

                // Distance is never negative, so this branch catches everything closer than 5 with
                // a short jump.
                if (distanceCheck(0f, entity))
                {
                    entity.jumpSelection = 0;
                    entity.directionSelect = (_direction.x <= -0.1f) ? 1 : -1;
                    fsm.ChangeState(RocketPenguinJump.i);
                    return;
                }
            }
        }else
        {
            fsm.ChangeState(RocketPenguinWanderChoice.i);
        }
    }
    /// <summary>
    /// True when the target is at least _distance away; MostHated must be non-null.
    /// </summary>
    public bool distanceCheck(float _distance, RocketPenguin entity)
    {
        if (Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.pos) >= _distance)
        {
            return true;
        }
        return false;
    }
}

/// <summary>
/// Walks for walkTimer, then chooses again; a horizontal terrain hit may trigger a random jump.
/// </summary>
public class RocketPenguinWalk : FState<BaseCreature>
{
    public static RocketPenguinWalk i = new RocketPenguinWalk();

    public void doEnter(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        entity.scriptedEntity.maxVel = new Vector2(5f, 20f);
        if (entity.enemyDirection == Vector2.zero)
        {
            // With no target direction, the penguin walks to a random side at full maxSpeed.
            // Otherwise the x part of the unit vector scales the speed, so a target mostly above
            // or below gives a slow walk.
            entity.scriptedEntity.accel.x = BaseCreature.rand.NextDouble() > 0.5 ? entity.CreatureData.maxSpeed : -entity.CreatureData.maxSpeed;

        }else
        {
            entity.scriptedEntity.accel.x = entity.enemyDirection.x * entity.CreatureData.maxSpeed;
        }
        entity.walkTimer.reset();
        entity.SetAnimation("WalkHigh");
    }

    public void doExecute(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        if (entity.walkTimer.expired())
        {
            if (entity.MostHated != null)
            {
                fsm.ChangeState(RocketPenguinPursueChoice.i);
            }
            else
            {
                fsm.ChangeState(RocketPenguinWanderChoice.i);
            }
        }
    }

    public void collideTerrain(FSM<BaseCreature> fsm, RocketPenguin penguin, TraceResult trace)
    {
        // On horizontal blocking, half the time a standing penguin jumps with a random preset and
        // side; otherwise it reverses and walks back.
        if (trace.collision.x)
        {
            if (BaseCreature.rand.NextDouble() > 0.5 && penguin.scriptedEntity.standing)
            {
                
                
                penguin.jumpSelection = BaseCreature.rand.Next(0, 3);
                penguin.directionSelect = (BaseCreature.rand.NextDouble() > .5f) ? 1 : -1;
                
                fsm.ChangeState(RocketPenguinJump.i);
                return;
            }
            penguin.scriptedEntity.accel.x = -penguin.scriptedEntity.accel.x;
        }
    }
}

/// <summary>
/// Idle choice that ignores targets. After wanderTimer, half the time it makes a random jump,
/// otherwise a walk to a random side; targets are taken up again when jump, walk or fire end.
/// </summary>
public class RocketPenguinWanderChoice : FState<BaseCreature>
{
    public static RocketPenguinWanderChoice i = new RocketPenguinWanderChoice();

    public void doEnter(FSM<BaseCreature> fsm, RocketPenguin entity)
    {

        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0f, 20f);
        entity.SetAnimation("StandHigh");
        entity.wanderTimer.reset();
    }

    public void doExecute(FSM<BaseCreature> fsm, RocketPenguin entity)
    {
        if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
        {
            if(BaseCreature.rand.NextDouble() > 0.5 && entity.scriptedEntity.standing)
            {
                
                entity.jumpSelection = BaseCreature.rand.Next(0, 3);
                entity.directionSelect = (BaseCreature.rand.NextDouble() > .5f) ? 1 : -1;
                
                fsm.ChangeState(RocketPenguinJump.i);
                return;
            }

            // Clearing enemyDirection makes the walk state pick a random side.
            entity.enemyDirection = Vector2.zero;
            fsm.ChangeState(RocketPenguinWalk.i);
        }
    }
}
