/*
 * A snail's wandering state: it walks at a fixed speed, flips direction when its wander timer runs
 * out, and may flip after pushing against a wall. collideTerrain stores the latest terrain trace
 * in entity.lastTrace, and doExecute reads it on the next tick. When the snail gains a hate
 * target, control passes to SnailAttack.
 */
using UnityEngine;

public class SnailWander : FState<BaseCreature>
{
    private const float MAX_WALL_TIME = 2.0f;

    public static SnailWander i = new SnailWander();

    public void doEnter(FSM<BaseCreature> fsm, Snail entity)
    {
        // Mathf.Sign returns 1 for zero, so a snail entering with accel.x of 0 starts moving in
        // the positive x direction.
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.changeWanderTime(entity);
        entity.wallGrindTime = 0;
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Snail entity, TraceResult trace)
    {
        // On a sideways hit while standing, there is an 80% chance the snail jumps to try to clear
        // the obstacle.
        if (trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2)
        {
            entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
        }
        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Snail entity)
    {
        if (entity.lastTrace.collision.x)
        {
            // Time spent against a wall, in the same units as gc.system.tick. With a 0.5 tick,
            // four blocked ticks reach the 2.0 limit, and from then on each blocked tick has a 50%
            // chance to turn around.
            entity.wallGrindTime += gc.system.tick;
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

        if (entity.wanderVariance.expired())
        {
            entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -Mathf.Sign(entity.scriptedEntity.accel.x);
            entity.changeWanderTime(entity);
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Snail entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        // A null target is ignored here, so losing aggro does not leave this state.
        if (newTarget != null)
        {
            fsm.ChangeState(SnailAttack.i);
        }
    }
}
