/*
 * Defines a creature that moves by rocket-pack jumps and fires explosive shots at faction-1
 * entities ahead of it, driven by shared finite-state-machine states. On the server, init starts
 * it in the wander choice state and adds a global attack state that raycasts ahead every update
 * and switches to the fire state when fireRate allows. The choice states pause, then pick a walk
 * or a jump, writing jumpSelection, directionSelect or enemyDirection on the creature for the next
 * state's doEnter to read. The jump and fire states wait for jumpSetting to be cleared on landing,
 * then return to pursue when a hated target exists, otherwise to wander.
 */
using UnityEngine;
[FactoryAttribute("Creatures", "MorterPenguin")]
public class MorterPenguin : BaseCreature
{
    /// <summary>
    /// Preset of the jump in progress, or null when none. The jump and fire states treat null while
    /// standing as landed, and StopRocketJump is what clears it.
    /// </summary>
    public JumpSetting jumpSetting;
    /// <summary>
    /// Set by the jump state to the preset that just ended, just before StopRocketJump clears
    /// jumpSetting.
    /// </summary>
    public JumpSetting jumpLastSetting;
   
    /// <summary>
    /// Index into jumpSettings chosen by a choice state before it enters the jump state. It must be
    /// 0, 1 or 2, since the array has three presets.
    /// </summary>
    public int jumpSelection;
    /// <summary>
    /// A value of 1 makes UpdateDirection face +x (flipX true), and any other value faces -x.
    /// Choice states write it, and the jump and fire states read it.
    /// </summary>
    public float directionSelect;

    /// <summary>
    /// Three presets indexed by jumpSelection, rising in forward and jump power. The random offset
    /// added here stays in each preset, and UseRocketPack only swaps its own later offsets.
    /// </summary>
    private JumpSetting[] jumpSettings = new JumpSetting[]
        {
            new JumpSetting
            {
                maxVel = new Vector2(10, 50),
                forwardPower = 8 + BaseCreature.rand.Next(-2, 3),
                jumpPower = 20 + BaseCreature.rand.Next(-5, 5)

            },

            new JumpSetting
            {
                maxVel = new Vector2(10, 50),
                forwardPower = 12 + BaseCreature.rand.Next(-2, 3),
                jumpPower = 30 + BaseCreature.rand.Next(-5, 5)

            },

            new JumpSetting
            {
                maxVel = new Vector2(13, 50),
                forwardPower = 13 + BaseCreature.rand.Next(-2, 3),
                jumpPower = 35 + BaseCreature.rand.Next(-5, 5)
            },
        };
    /// <summary>
    /// Normalized direction toward the target, read by the walk state. Vector2.zero tells that
    /// state to pick a random side.
    /// </summary>
    public Vector2 enemyDirection = Vector2.zero;
    /// <summary>
    /// Pause before the wander and pursue choice states act, reset in their doEnter.
    /// </summary>
    public Timer wanderTimer = new Timer(0.5);
    public Timer jumpBuffer = new Timer(1.5);
    /// <summary>
    /// Length of a walk before the walk state hands back to a choice state.
    /// </summary>
    public Timer walkTimer = new Timer(3.0);
    public Timer squawkTimer = new Timer(2);
    /// <summary>
    /// Reused hit buffer for the forward raycast in the global attack state.
    /// </summary>
    public Entity[] raycastEntities = new Entity[16];
    /// <summary>
    /// Minimum gap between entries into the fire state. The global attack state resets it when it
    /// switches.
    /// </summary>
    public Timer fireRate = new Timer(1);
    /// <summary>
    /// Set when a shot fires on frame 5 and cleared on frame 7, so one firing animation cannot fire
    /// twice.
    /// </summary>
    public bool attackLock=false;
    /// <summary>
    /// Motion snapshot taken when the fire state starts. Acceleration and max velocity are put back
    /// after an airborne shot.
    /// </summary>
    public Vector2 savedVecloity = Vector2.zero;
    public Vector2 savedAcceleration = Vector2.zero;
    public Vector2 savedMaxVel = Vector2.zero;
    private AnimationEffect MorterSmoke;
    private AnimationEffect Flare;
    /// <summary>
    /// Per-preset random offsets last applied by UseRocketPack, kept so the next use can remove
    /// them before adding fresh ones.
    /// </summary>
    private int[] forwardOffsets = new int[3];
    private int[] jumpOffsets = new int[3];

    public override void BaseCreature_OnInit()
    {
        targetFactionID = 1;

        scriptedEntity.nearEntityRange = 0.01f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1;
        scriptedEntity.maxVel = new Vector2(8, 20);
        SetAnimation("WalkAnim".i());

        // A coin flip gives 1 or -1, so the creature spawns facing a random side.
        var random = rand.NextDouble() > 0.5 ? 1 : -1;
        UpdateDirection(random);
        // States are installed only when not a client. The global attack state then runs alongside
        // whichever state is current.
        if(!gc.net.IsClient)
        {
        FSM.ChangeState(MorterPenguinWanderChoice.i);
        FSM.SetGlobalState(MorterPenguinGlobalAttack.i);
        }
    }

    public override void BaseCreature_Update()
    {
        // Keeps both attached effects mirrored with the body's facing whenever the smoke effect
        // exists.
        if (MorterSmoke != null)
        {
            MorterSmoke.flipX = scriptedEntity.currentAnim.flipX;
            Flare.flipX = scriptedEntity.currentAnim.flipX;
        }

        if (squawkTimer.expired())
        {
            // After a squawk the timer is reset and randomized, so squawks come at varying
            // intervals.
            squawkTimer.reset();
            squawkTimer.randomize();
            PlaySound("Squawk".i(), true);
    }

    }
    /// <summary>
    /// Ends a rocket jump by restoring a horizontal cap of 13, wider than the 8 set at init. It
    /// clears jumpSetting so the states can detect the landing, and swaps the fire loop for a
    /// landing sound.
    /// </summary>
    public void StopRocketJump()
    {
        scriptedEntity.maxVel = new Vector2(13, 20);
        jumpSetting = null;
        StopLoop("FireLoop".i());
        PlaySound("Landing".i(), true);
    }



    public void UpdateDirection(float direction)
    {
        // Only an exact 1 faces +x. A value of -1, 0 or anything else leaves flipX false.
        if (direction == 1)
        {
            scriptedEntity.currentAnim.flipX = true;
        }
        else
        {
            scriptedEntity.currentAnim.flipX = false;
        }
    }

    /// <summary>
    /// Starts a jump with preset jumpTypeIndex toward direction. It does so only while standing and
    /// while the current preset, if any, does not report itself blocked. On refusal jumpSetting is
    /// left unchanged.
    /// </summary>
    public void UseRocketPack(int jumpTypeIndex, float direction)
    {

        if (!scriptedEntity.standing)
        {
            return;
        }

        if (jumpSetting != null && jumpSetting.IsBlocked())
        {
            return;
        }

        // Each use swaps the previous per-use offset for a fresh one. For example, with
        // forwardPower P and a recorded offset of 1, a new offset of -2 gives P - 3, and -2 is
        // recorded for next time.
        jumpSetting = jumpSettings[jumpTypeIndex];
        int forwardOffset = BaseCreature.rand.Next(-2, 3);
        int jumpOffset = BaseCreature.rand.Next(-5, 5);
        jumpSetting.forwardPower += forwardOffset - forwardOffsets[jumpTypeIndex];
        jumpSetting.jumpPower += jumpOffset - jumpOffsets[jumpTypeIndex];
        forwardOffsets[jumpTypeIndex] = forwardOffset;
        jumpOffsets[jumpTypeIndex] = jumpOffset;
        jumpSetting.direction = direction;
        // jumpSettings[jumpTypeIndex] is the same object as jumpSetting here, so set receives the
        // just-adjusted powers and direction.
        jumpSettings[jumpTypeIndex].set(scriptedEntity);
        SetAnimation("JumpStart".i());
        PlaySound("JumpTakeOff".i(), true);
        PlayLoop("FireLoop".i());
    }
    public void PenguinFire()
    {
    // Needs a hated target, since the shot speed depends on its distance.
    if(mostHated==null){return;}
    Vector2 firingPosition = scriptedEntity.pos;
    // The shot starts one unit above the creature's position in y.
    firingPosition.y += 1;

    // The facing vector is rotated 70 degrees about z. Facing +x, (1,0) turned by -70 gives about
    // (0.34, -0.94). Facing -x, (-1,0) turned by +70 gives about (-0.34, -0.94). Both facings
    // therefore share the same vertical part, mirrored horizontally.
    Quaternion Xrotaion;
    if (scriptedEntity.currentAnim.flipX)
    {
		Xrotaion = Quaternion.Euler (0.0f, 0.0f, -70.0f);
    }
    else
    {
		Xrotaion = Quaternion.Euler (0.0f, 0.0f, 70.0f);
    }


    int Xdir;
    if (scriptedEntity.currentAnim.flipX)
    {
        Xdir = 1 ;
    }
    else
    {
        Xdir = -1;
    }
    Vector2 forwards = new Vector2(Xdir, 0);
    forwards = (Vector2)(Xrotaion * forwards);


    // Speed grows with range: 10, plus a small random offset, plus 1.2 per unit of distance. A
    // target 10 units away gives about 22. Area and tile damage are each half the attack damage,
    // rounded to an int.
    var projectileConfig = new ProjectileConfig
    {
       position = firingPosition,
       muzzleForward = forwards.normalized,
       fireSpeed = 10 + BaseCreature.rand.Next(-2, 3) + (1.2f * Vector2.Distance(MostHated.GetPosition(), scriptedEntity.pos)),
       maxLifeTime = 5.0f,

       brightness = 0.23f,
       lightRadius = 5f,

       AoEDamage = Mathf.RoundToInt((float)(CreatureData.attackDamage / 2)),
       damageRange = 4,
       tileDamage = Mathf.RoundToInt((float)(CreatureData.attackDamage / 2)),
    };

    FireProjectile(EGame.i.getDatabase().getTangible<ProjectileData>("MorterPenguinShot".i()), projectileConfig);
    }
}

/// <summary>
/// Firing state, entered from the global attack state. It freezes the creature, plays a ground or
/// airborne firing animation, and leaves through OnAnimationFrame.
/// </summary>
public class MorterPenguinFire : FState<BaseCreature>
{
    /// <summary>
    /// One shared instance serves every penguin, so each of these states keeps per-creature data on
    /// the MorterPenguin fields rather than on itself.
    /// </summary>
    public static MorterPenguinFire i = new MorterPenguinFire();

    public void doEnter(FSM<BaseCreature> fsm, MorterPenguin entity)
    {
        entity.UpdateDirection(entity.directionSelect);

        //Freeze the penguin.
        entity.savedVecloity = entity.scriptedEntity.vel;
        entity.scriptedEntity.vel = Vector2.zero;
        entity.savedAcceleration = entity.scriptedEntity.accel;
        entity.scriptedEntity.accel = Vector2.zero;
        // After a ground shot the zero max velocity stays in place. The pursue or wander choice
        // state entered next sets its own velocity, acceleration and max velocity.
        entity.savedMaxVel = entity.scriptedEntity.maxVel;
        entity.scriptedEntity.maxVel = new Vector2(0, 0);

        // In the air, gravity is switched off so the creature hangs while firing. Frame 7 of that
        // animation turns it back on.
        if (!entity.scriptedEntity.standing)
        {
            entity.SetAnimation("JumpedandFire".i());
            entity.scriptedEntity.gravityFactor = 0;
        }
        else
        {
            entity.SetAnimation("FireRocketlauncher".i());
        }

    }
    public void OnAnimationFrame(FSM<BaseCreature> fsm, MorterPenguin entity, string AnimationName, int frame, int loopcount)
    {
        //using rocketpak and not slamming into the ground.
        if (AnimationName == "JumpStart".i())
        {
            // After an airborne shot this state stays active with the JumpStart animation, so this
            // branch does the landing work the jump state would otherwise do. It ends the jump
            // once the preset stops jumping, then leaves once standing.
            if (entity.jumpSetting != null && !entity.jumpSetting.IsJumping())
            {
                entity.StopRocketJump();
            }

            if (entity.scriptedEntity.standing && entity.jumpSetting == null)
            {

                if (entity.MostHated != null)
                {
                    fsm.ChangeState(MorterPenguinPursueChoice.i);
                }
                else
                {
                    fsm.ChangeState(MorterPenguinWanderChoice.i);
                }
            }
        }

        //jumped and firing
        if (AnimationName == "JumpedandFire".i())
        {
            // The shot fires on frame 5, and attackLock stops a repeated frame-5 callback from
            // firing again.
            if (frame == 5)
            {
                if (entity.attackLock == false)
                {
                    entity.attackLock = true;
                    entity.PenguinFire();

                }
            }
            // Frame 7 restores gravity, max velocity and the acceleration saved on entry. It then
            // returns to JumpStart so the JumpStart branch above handles the fall.
            if (frame == 7)
            {
		        entity.attackLock=false;
                entity.scriptedEntity.gravityFactor = 1;
                entity.scriptedEntity.maxVel = entity.savedMaxVel;
                entity.scriptedEntity.accel = entity.savedAcceleration;

                entity.SetAnimation("JumpStart".i());
            }
        }

        //firing event on the ground.
        if (AnimationName == "FireRocketlauncher".i())
        {
            if (frame == 5)
            {
                if (entity.attackLock == false)
                {
                    entity.attackLock = true;
                    entity.PenguinFire();

                }
            }
            // The ground shot ends here: unlock, switch to the walk animation, and go back to
            // pursuing or wandering depending on whether a hated target exists.
            if (frame == 7)
            {
                entity.attackLock = false;
                entity.SetAnimation("WalkAnim".i());
                if (entity.MostHated != null)
                {
                    fsm.ChangeState(MorterPenguinPursueChoice.i);
                }
                else
                {
                    fsm.ChangeState(MorterPenguinWanderChoice.i);
                }
            }
        }
    }
}

public class MorterPenguinGlobalAttack : FState<BaseCreature>
{
    public static MorterPenguinGlobalAttack i = new MorterPenguinGlobalAttack();

    public void doExecute(FSM<BaseCreature> fsm, MorterPenguin entity)
    {
        // There is nothing to scan until the entity is in a world.
        if(entity.scriptedEntity.EOSWorld == null)
        {
         return;
        }
        // No scan while already firing, so the fire state is not re-entered in the middle of its
        // animation.
        if (fsm.CurrentState != MorterPenguinFire.i)
        {
            int raycastHits;

            // Casts 17 units horizontally toward the facing side (+x when flipX is true), starting
            // 0.5 in x and y from the position, and fills the buffer.
            raycastHits = entity.scriptedEntity.EOSWorld.raycastEntities(entity.scriptedEntity.pos.x + 0.5f, entity.scriptedEntity.pos.y + 0.5f, entity.scriptedEntity.currentAnim.flipX ? 17 : -17, 0, entity.scriptedEntity, ref entity.raycastEntities);
            if (raycastHits != 0)
            {
                foreach (var entityData in entity.raycastEntities)
                {

                    // The buffer is read only up to its first null entry.
                    if (entityData == null) break;

                    // Each faction-1 hit gains 0.5 hate. Since fireRate is reset on the first
                    // switch, the fire state is entered at most once per fireRate period.
                    if (entityData.factionID == 1)
                    {
                        entity.AddHate(entityData as IAggroTarget, 0.5f);
                        if (entity.fireRate.expired())
                        {
                            entity.fireRate.reset();
                            fsm.ChangeState(MorterPenguinFire.i);
                        }
                    }


                }
            }
        }
    }
}




public class MorterPenguinJump : FState<BaseCreature>
{
    public static MorterPenguinJump i = new MorterPenguinJump();

    public void doEnter(FSM<BaseCreature> fsm, MorterPenguin entity)
    {
        // UseRocketPack may refuse when not standing or when blocked. The checks in doExecute
        // still decide when to leave either way.
        entity.UseRocketPack(entity.jumpSelection, entity.directionSelect);
        entity.jumpBuffer.reset();
        entity.SetAnimation("JumpStart".i());
    }

    public void doExecute(FSM<BaseCreature> fsm, MorterPenguin entity)
    {
        // A preset that has stopped jumping is stored in jumpLastSetting, then cleared by
        // StopRocketJump.
        if (entity.jumpSetting != null && !entity.jumpSetting.IsJumping())
        {
            entity.jumpLastSetting = entity.jumpSetting;
            entity.StopRocketJump();
        }

        // On landing the creature faces the chosen direction and halts horizontally, with a (0,
        // 20) cap before handing over.
        if (entity.scriptedEntity.standing && entity.jumpSetting == null)
        {
            entity.SetAnimation("WalkAnim".i());
            entity.UpdateDirection(entity.directionSelect);
            entity.scriptedEntity.vel = Vector2.zero;
            entity.scriptedEntity.accel = Vector2.zero;
            entity.scriptedEntity.maxVel = new Vector2(0, 20);
        }

        // The same landing condition is checked again to pick the next state: pursue when a hated
        // target exists, otherwise wander.
        if (entity.scriptedEntity.standing && entity.jumpSetting == null)
        {
            if (entity.MostHated != null)
            {
                fsm.ChangeState(MorterPenguinPursueChoice.i);
            }
            else
            {
                fsm.ChangeState(MorterPenguinWanderChoice.i);
            }
        }
    }
}

public class MorterPenguinPursueChoice : FState<BaseCreature>
{
    public static MorterPenguinPursueChoice i = new MorterPenguinPursueChoice();

    public void doEnter(FSM<BaseCreature> fsm, MorterPenguin entity)
    {

        // Halts the creature and restarts wanderTimer so it pauses before choosing.
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);
        entity.SetAnimation("WalkAnim".i());
        entity.wanderTimer.reset();
    }

    public void doExecute(FSM<BaseCreature> fsm, MorterPenguin entity)
    {
        if (entity.MostHated != null)
        {
            if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
            {
                // direction points from the target to the creature. A target on the +x side gives
                // x <= -0.1 and so directionSelect 1 (face +x). A target almost straight above or
                // below gives -1.
                var direction = (entity.scriptedEntity.pos - entity.MostHated.GetPosition()).normalized;

                // Branches run from farthest to nearest because distanceCheck is an at-least test.
                // At distance 12 the 20 test fails and the 10 test picks preset 1. From 5 up to
                // under 10, a coin flip chooses between preset 0 and walking toward the target.
                if (distanceCheck(20, entity))
                {
                    entity.jumpSelection = 2;
                    entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                    fsm.ChangeState(MorterPenguinJump.i);
                }
                else if (distanceCheck(10, entity))
                {
                    entity.jumpSelection = 1;
                    entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                    fsm.ChangeState(MorterPenguinJump.i);
                }
                else if (distanceCheck(5, entity))
                {
                    if (BaseCreature.rand.NextDouble() > 0.5 && entity.scriptedEntity.standing)
                    {
                        entity.jumpSelection = 0;
                        entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                        fsm.ChangeState(MorterPenguinJump.i);
                    }
                    else
                    {
                        entity.enemyDirection = (entity.MostHated.GetPosition() - entity.scriptedEntity.pos).normalized;
                        fsm.ChangeState(MorterPenguinWalk.i);
                    }
                }
                else if (distanceCheck(0, entity))
                {
                  entity.jumpSelection = 0;
                  entity.directionSelect = direction.x <= -0.1 ? 1 : -1;
                  fsm.ChangeState(MorterPenguinJump.i);
                }
            }
        }
        else
        {
            // With the target lost, the creature falls back to wandering.
            fsm.ChangeState(MorterPenguinWanderChoice.i);
        }


    }
    /// <summary>
    /// Returns true when the target is at least _distance away. The caller must make sure MostHated
    /// is not null.
    /// </summary>
    public bool distanceCheck(float _distance, MorterPenguin entity)
    {
        if (Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.pos) >= _distance)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}

public class MorterPenguinWalk : FState<BaseCreature>
{
    public static MorterPenguinWalk i = new MorterPenguinWalk();

    public void doEnter(FSM<BaseCreature> fsm, MorterPenguin entity)
    {
        // Caps horizontal speed at 5 while walking.
        entity.scriptedEntity.maxVel = new Vector2(5, 20);
        // A zero enemyDirection means a random side at full maxSpeed. Otherwise the x part scales
        // the speed, so direction (0.6, 0.8) with maxSpeed 10 gives accel.x 6.
        if (entity.enemyDirection == Vector2.zero)
        {
            entity.scriptedEntity.accel.x = BaseCreature.rand.NextDouble() > 0.5 ? entity.CreatureData.maxSpeed : -entity.CreatureData.maxSpeed;
        }
        else
        {

            entity.scriptedEntity.accel.x = entity.enemyDirection.x * entity.CreatureData.maxSpeed;

        }

        entity.walkTimer.reset();

        entity.SetAnimation("WalkAnim".i());
    }

    public void doExecute(FSM<BaseCreature> fsm, MorterPenguin entity)
    {


        // When walkTimer expires, control returns to pursuit if a hated target exists, otherwise
        // to wandering.
        if (entity.walkTimer.expired())
        {
            if (entity.MostHated != null)
            {
                fsm.ChangeState(MorterPenguinPursueChoice.i);
            }
            else
            {
                fsm.ChangeState(MorterPenguinWanderChoice.i);
            }
        }
    }

    public void collideTerrain(FSM<BaseCreature> fsm, MorterPenguin penguin, TraceResult trace)
    {
        // On a horizontal terrain hit, half the time (if standing) the creature jumps with a
        // random preset and direction. Otherwise it reverses its acceleration and walks the other
        // way.
        if (trace.collision.x)
        {
            if (BaseCreature.rand.NextDouble() > 0.5 && penguin.scriptedEntity.standing)
            {
                //choose a jump type
                penguin.jumpSelection = BaseCreature.rand.Next(0, 3);
                // The direction is a coin flip between 1 (face +x) and -1.
                penguin.directionSelect = BaseCreature.rand.NextDouble() > 0.5 ? 1 : -1;

                fsm.ChangeState(MorterPenguinJump.i);


            }
            else
            {
                penguin.scriptedEntity.accel.x = -penguin.scriptedEntity.accel.x;

            }
        }
    }
}

public class MorterPenguinWanderChoice : FState<BaseCreature>
{
    public static MorterPenguinWanderChoice i = new MorterPenguinWanderChoice();

    public void doEnter(FSM<BaseCreature> fsm, MorterPenguin entity)
    {

        // Halts the creature so it stands still through the pause.
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);
        entity.SetAnimation("WalkAnim".i());
        entity.wanderTimer.reset();//sets the wander choice to have no movement for half a second
    }

    public void doExecute(FSM<BaseCreature> fsm, MorterPenguin entity)
    {

        // Acts only after the pause and while standing. The inner standing check repeats that
        // condition.
        if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
        {
            if (BaseCreature.rand.NextDouble() > 0.5 && entity.scriptedEntity.standing)
            {
                // A coin flip picks a jump with a random preset index and direction.
                entity.jumpSelection = BaseCreature.rand.Next(0, 3);
                entity.directionSelect = BaseCreature.rand.NextDouble() > 0.5 ? 1 : -1;
                fsm.ChangeState(MorterPenguinJump.i);
            }
            else
            {
                // Clearing enemyDirection makes the walk state pick a random side.
                entity.enemyDirection = Vector2.zero;
                fsm.ChangeState(MorterPenguinWalk.i);
            }
        }
    }
}
