/*
 * A hovering spiked enemy driven by four shared finite-state-machine states: Wander, Attack, Dazed
 * and Spike. On the server it starts in Wander. Gaining a hate target, or touching an entity of
 * its target type, moves it to Attack, which pursues the most hated target. In Attack, once
 * SpikeCoolDown has expired and the target is within 15 units, it halts through SpikePrepFire and
 * then enters Spike. There it stops, plays the attack animation and fires a ring of projectiles
 * before returning to Attack. Touching a faction-1 entity, or grinding against terrain for 2
 * seconds, sends Attack to Dazed. The states hold no data of their own: all timers and flags live
 * on SpikeSphere.
 */
using System;
using UnityEngine;

[Factory("Creatures", "SpikeSphere")]
public class SpikeSphere : BaseCreature
{
    /// <summary>
    /// Written by Attack.collideTerrain and cleared at the end of each Attack.doExecute, so it only
    /// reflects collisions since the previous tick.
    /// </summary>
    public TraceResult lastTrace;
    public Timer applyEffectTimer = new Timer(4d);
    public Timer dazedTimer = new Timer(1.5);
    public bool SpikeFire = false;
    public Timer SpikeCoolDown = new Timer(1d);
    public Timer SpikePrepFire = new Timer(2d);
    /// <summary>
    /// Adds up ticks spent touching terrain while in Attack. It is reset only when Attack is
    /// entered, so separate wall contacts during one Attack stay add together.
    /// </summary>
    public float wallGrindTime = 0;
    public float dazedTime = 0;
    public Vector2 dazedSpeedRange = Vector2.zero;
    public Vector2 pursuteSpeedRange = Vector2.zero;
    private ProjectileData projectileData;
    public string effectUsed = System.String.Empty;
    public Timer soundCoolDown = new Timer(1.0f);
    public Timer flySoundCoolDown = new Timer(2.0f);
    SoundData fireSound;
    
    public override void BaseCreature_OnInit()
    {

        scriptedEntity.useNaviator = true;

        targetEntityTypeID = EntityType.Player;
        targetFactionID = 1;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.bounciness = 2;
        scriptedEntity.minBouceVelocity = 1;
        scriptedEntity.ignoreGravity = true;

        projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("!base/spkball");

        // The state machine is only started on the server; clients never enter a state here.
        if (!gc.net.IsClient)
        {
            this.FSM.ChangeState(SpikeSphereWander.i);
        }

        CustomTangibleLoad();
        scriptedEntity.nav.mass = 5;
        scriptedEntity.nav.maxSpeed = 2;

        // fireSound is only loaded when the creature data names one, and FireSpikes checks it for
        // null before playing.
        if (((CreatureData)scriptedEntity.data).fireSound != String.Empty)
        {
            fireSound = EGame.i.getDatabase().getTangible<SoundData>(((CreatureData)scriptedEntity.data).fireSound);
        }
    }
    public override void BaseCreature_Update()
    {
        base.BaseCreature_Update();
    }

    public void FireSpikes() {
        Vector2 startFacing = Vector2.right;

        ProjectileConfig config = new ProjectileConfig
        {
            position = scriptedEntity.pos,
            muzzleForward = startFacing,
            fireSpeed = 40,
            maxLifeTime = 3,
            brightness = 0.78f,
            lightRadius = 3

        };

        // Nine shots, rotated 40 degrees apart from the right-facing direction (0, 40, … 320
        // degrees), make an evenly spaced full ring. The same config object is reused, with only
        // its direction changed per shot.
        for (int i = 0; i < 9; i++)
        {
            Quaternion rotation = Quaternion.Euler(new Vector3(0f, 0f, 40 * i));
            config.muzzleForward = rotation * startFacing;
            FireProjectile(projectileData, config);
        }

        if (fireSound != null) {
            gc.system.sound.Play(fireSound, scriptedEntity.pos);
        }

    }

    public void CustomTangibleLoad()
    {
        // Each tuning value falls back to a default when its custom key is missing. For example,
        // dazed_time defaults to 1.5 and the pursuit speed range defaults to 5–9.
        CreatureData.customData.getVector2("draze_speed_range", out dazedSpeedRange, new Vector2(4.0f, 10.0f));
        CreatureData.customData.getFloat("dazed_time", out dazedTime, 1.50f);
        CreatureData.customData.getVector2("pursuite_speed_range", out pursuteSpeedRange, new Vector2(5.0f, 9.0f));
        CreatureData.customData.getString("fireSound", out effectUsed, "Sounds/new_start");
       
    }
}
public class SpikeSphereAttack : FState<BaseCreature>
{
    
    /// <summary>
    /// There is one shared state instance for every SpikeSphere, so per-creature data must stay on
    /// the entity and never on the state.
    /// </summary>
    public static SpikeSphereAttack i = new SpikeSphereAttack();

    public void doEnter(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
        
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 10,
            wanderDistance = 1,
            wanderJitter = 0.25f,
            wanderPower = 1,
        });

        entity.SetAnimation("spk_ball");
        entity.SpikeCoolDown.reset();
        entity.SpikeFire = false;
        // UpdatePursuit adds a pursuit target only when the hated target is an EoSEntity.
        // Otherwise the wander-only configuration set just above stays in force.
        UpdatePursuit(fsm, entity.MostHated);
        // The pursuit speed is rolled once per entry into Attack. With the default range it falls
        // between 5 and 9.
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range( entity.pursuteSpeedRange.x, entity.pursuteSpeedRange.y);
        entity.wallGrindTime = 0;
    }

    public void OnHateChange(FSM<BaseCreature> fsm, SpikeSphere entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {

        if (newTarget != null)
        {

            UpdatePursuit(fsm, newTarget);

        }
        else
        {

            // Losing every hate target sends the sphere back to Wander.
            fsm.ChangeState(SpikeSphereWander.i);

        }

    }

    public void collideTerrain(FSM<BaseCreature> fsm, SpikeSphere entity, TraceResult trace)
    {
        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
        if (entity.MostHated != null)
        {

            // Fire preparation starts only when three conditions hold: the cooldown has expired,
            // the target is closer than 15 units, and no preparation is already running.
            if (entity.SpikeCoolDown.expired() && Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < 15f && !entity.SpikeFire == true)
            {
                entity.SpikeFire = true;
                entity.SpikePrepFire.reset();
            }
            if (entity.SpikeFire)
            {
                // During preparation, velocity is zeroed on every tick until SpikePrepFire expires
                // and the state switches to Spike.
                entity.scriptedEntity.vel = Vector2.zero;
                if (entity.SpikePrepFire.expired())
                {
                    
                    entity.SpikeFire = false;
                    fsm.ChangeState(SpikeSphereSpike.i);
                }
            }
        }

        // Any terrain contact since the last tick counts toward wall grinding. Once 2 seconds have
        // accumulated, Dazed follows, unless a spike volley is being prepared.
        if (entity.lastTrace.collision.x == true || entity.lastTrace.collision.y == true)
        {
            
            entity.wallGrindTime += gc.system.tick;

            if (entity.wallGrindTime >= 2.0f && !entity.SpikeFire == true)
            {

                fsm.ChangeState(SpikeSphereDazed.i);
            }
        }
        // The trace is cleared so that the next tick only sees collisions reported after this one.
        entity.lastTrace = default(TraceResult);
    }

    public void check(FSM<BaseCreature> fsm, SpikeSphere entity, Entity other)
    {
        
        // Touching a faction-1 entity dazes the sphere, except while it is preparing to fire.
        if (other.factionID == 1 && entity.SpikeFire == false)
        {
            if (fsm.CurrentState != SpikeSphereDazed.i)
            {
                fsm.ChangeState(SpikeSphereDazed.i);
            }
        }
    }
    private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        if (target is EoSEntity)
        {
            EoSEntity entity = (EoSEntity)target;

            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
            {
                pursuitNav = entity.nav,
                pursuitPower = 10,
                wanderRadius = 10,
                wanderDistance = 1,
                wanderJitter = 0.25f,
                wanderPower = 1,
            });
        }
    }

}
public class SpikeSphereDazed : FState<BaseCreature>
{
    public static SpikeSphereDazed i = new SpikeSphereDazed();

    public void doEnter(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
      
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 9,
            wanderDistance = 0.8f,
            wanderJitter = 0.3f,
            wanderPower = 3,
        });

        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(entity.dazedSpeedRange.x, entity.dazedSpeedRange.y);
        // The daze lasts dazedTime, which defaults to 1.5. Steering wanders at a random speed from
        // dazedSpeedRange.
        entity.dazedTimer.set(entity.dazedTime);
    }

    public void doExecute(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
        
        if (entity.dazedTimer.expired() == true)
        {
            // When the daze ends, the sphere returns to Wander only if it came from Wander; any
            // other previous state leads back to Attack.
            if (fsm.LastState == SpikeSphereWander.i)
            {
                fsm.ChangeState(SpikeSphereWander.i);
            }
            else {
                fsm.ChangeState(SpikeSphereAttack.i);
            }
        }

    }
}
public class SpikeSphereSpike : FState<BaseCreature>
{
    public static SpikeSphereSpike i = new SpikeSphereSpike();

    public void doEnter(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
        entity.SpikeCoolDown.reset();
        entity.scriptedEntity.vel = Vector2.zero;
        entity.SetAnimation("spk_ball_attack");
    }

    //Animation when spiking.
    public void OnAnimationFrame(FSM<BaseCreature> fsm, SpikeSphere entity, string AnimationName, int frame, int loopcount)
    {
        
        // The volley fires once the attack animation has completed at least one loop. The
        // animation is then set back to spk_ball.
        if (AnimationName == "spk_ball_attack" && loopcount > 0)
        {
            
            entity.FireSpikes();
            entity.SetAnimation("spk_ball");
        }
        
    }

    public void doExecute(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
        entity.scriptedEntity.vel = Vector2.zero;
      
        // Spike is left only after the cooldown reset on entry has expired, and only when the
        // previous state was Attack. Velocity is held at zero until then.
        if (entity.SpikeCoolDown.expired() && fsm.LastState == SpikeSphereAttack.i)
        {
            fsm.ChangeState(SpikeSphereAttack.i);
        }

    }

}
public class SpikeSphereWander : FState<BaseCreature>
{
    public static SpikeSphereWander i = new SpikeSphereWander();

    public void doEnter(FSM<BaseCreature> fsm, SpikeSphere entity)
    {
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration
        {
            wanderRadius = 10,
            wanderDistance = 1,
            wanderJitter = 0.25f,
            wanderPower = 1,
        });

        entity.SetAnimation("spk_ball");
        // Wander speed is a whole-number random value starting at 1.
        fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Next(1, 4);

    }

    public void OnHateChange(FSM<BaseCreature> fsm, SpikeSphere jelly, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {

            fsm.ChangeState(SpikeSphereAttack.i);

        }
    }
    public void check(FSM<BaseCreature> fsm, SpikeSphere entity, Entity other)
    {
        // Touching an entity of the target type, Player by default, starts an attack even without
        // any hate change.
        if (other.entityTypeID == entity.TargetEntityTypeID)
        {
            
            fsm.ChangeState(SpikeSphereAttack.i);
        }
    }

}
