/*
 * Three finite-state-machine states drive the Scord creature: wander, attack and sting. Each state
 * is one shared singleton, so per-creature data lives on the Scord itself. Wander paces back and
 * forth and switches to attack once a hate target appears. Attack chases the most-hated target,
 * jumps at targets above it and enters sting when in range and the attack pause has expired. Sting
 * halts the creature, plays the fire animation, then fires and returns to attack; collideTerrain
 * stores the trace that the next doExecute reads to detect wall grinding.
 */
using System;
using UnityEngine;
using Lidgren.Network;

public class ScordAttack : FState<BaseCreature>
{

    private const float MAX_WALL_TIME = 1f;
    private const float PLAYER_OFFSET = 3;

    /// <summary>
    /// One instance serves every Scord, so no per-creature state may be kept in this class.
    /// </summary>
    public static ScordAttack i = new ScordAttack();

    public void doEnter(FSM<BaseCreature> fsm, Scord entity)
    {

        entity.scriptedEntity.maxVel = new Vector2(8, 20);

        // Keeps the current direction but uses the chase speed as magnitude; Mathf.Sign returns 1
        // for zero, so a stopped creature heads toward positive x.
        entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);

        entity.wallGrindTime = 0;

        // First jump delay is random in the range 0 to 2 seconds.
        entity.jumpTimer.set((float)BaseCreature.rand.NextDouble() * 2.0f);
    }


    public void collideTerrain(FSM<BaseCreature> fsm, Scord entity, TraceResult trace)
    {

        if (trace.collision.x)
        {

            if (entity.scriptedEntity.standing)
            {

                // Negative y velocity is upward here: hitting a wall while standing makes the
                // creature jump over it.
                entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);

            }

        }

        entity.lastTrace = trace;

    }

    public void doExecute(FSM<BaseCreature> fsm, Scord entity)
    {
        if (entity.MostHated != null)
        {
            if (!entity.hasJumped && Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < entity.attackRange && entity.attackPause.expired())
            {
                fsm.ChangeState(ScordSting.i);
            }
        }

        if (entity.lastTrace.collision.x)
        {

            // Time spent pressed against a wall accumulates each tick; after one second the
            // creature reverses direction.
            entity.wallGrindTime += gc.system.tick;

            if (entity.wallGrindTime >= MAX_WALL_TIME)
            {

                entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;

                entity.wallGrindTime = 0;

            }

        }
        else
        {

            entity.wallGrindTime = 0;

            if (entity.MostHated != null)
            {

                // Direction is re-aimed only on the ground, so it stays fixed in mid-air.
                if (entity.scriptedEntity.standing)
                    entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);

                if (entity.scriptedEntity.standing)
                {
                    // If the target is more than 3 units above, the creature jumps with a 70%
                    // chance; the timer is rearmed either way, delaying the next try by up to 2
                    // seconds.
                    if (entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - PLAYER_OFFSET && entity.jumpTimer.expired())
                    {

                        if (BaseCreature.rand.NextDouble() > 0.3)

                            entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);

                        entity.jumpTimer.set((float)BaseCreature.rand.NextDouble() * 2.0f);

                    }
                }

            }

        }

    }

    public void OnHateChange(FSM<BaseCreature> fsm, Scord entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {

        if (newTarget == null)
        {

            fsm.ChangeState(ScordWander.i);

        }

    }

    /// <summary>
    /// Returns jumpPower plus a random 0 to 20; for example, a jumpPower of 30 gives 30 to 50.
    /// </summary>
    public float TheJumpPower(float powerVariance, Scord crab)
    {
        var multiplier = crab.CreatureData.jumpPower + (float)(BaseCreature.rand.NextDouble() * 20);

        return multiplier;
    }

}

public class ScordWander : FState<BaseCreature>
{

    /// <summary>
    /// Wander tolerates two seconds against a wall before it may turn.
    /// </summary>
    private const float MAX_WALL_TIME = 2f;
    public static ScordWander i = new ScordWander();

    public void doEnter(FSM<BaseCreature> fsm, Scord entity)
    {

        entity.scriptedEntity.maxVel = new Vector2(8, 20);

        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);

        entity.wallGrindTime = 0;

    }

    public void collideTerrain(FSM<BaseCreature> fsm, Scord entity, TraceResult trace)
    {

        // Hitting a wall while standing gives an 80% chance to jump, using plain jumpPower with no
        // random bonus.
        if (trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2)
        {

            entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;

        }

        entity.lastTrace = trace;

    }

    public void doExecute(FSM<BaseCreature> fsm, Scord entity)
    {

        if (entity.lastTrace.collision.x)
        {

            entity.wallGrindTime += gc.system.tick;

            // After the two seconds, each tick has a 50% chance to turn, so the turning time
            // varies.
            if (entity.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5)
            {

                entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -Mathf.Sign(entity.scriptedEntity.accel.x);

                entity.wallGrindTime = 0;

            }

        }
        else
        {

            entity.wallGrindTime = 0;



        }

    }

    public void OnHateChange(FSM<BaseCreature> fsm, Scord entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {

        if (newTarget != null)
        {

            fsm.ChangeState(ScordAttack.i);

        }

    }
}


public class ScordSting : FState<BaseCreature>
{
    public static ScordSting i = new ScordSting();

    public void doEnter(FSM<BaseCreature> fsm, Scord entity)
    {
        entity.SetAnimation("fire");

        entity.scriptedEntity.vel = Vector2.zero;
        // A zero maximum velocity pins the creature in place while the sting animation plays.
        entity.scriptedEntity.maxVel = Vector2.zero;
    }

    public void OnAnimationFrame(FSM<BaseCreature> fsm, Scord entity, String AnimationName, int frame, int loopcount)
    {

        // Waits for a nonzero loopcount, then fires once and leaves the state, so later frames are
        // not handled here.
        if (AnimationName == "fire" && loopcount != 0)
        {

            entity.Fire();
            entity.SetAnimation("run");
            fsm.ChangeState(ScordAttack.i);

        }

    }

}
