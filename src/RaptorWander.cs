/*
 * Roaming state for a raptor. It walks at WANDER_SPEED, often hops walls it runs into and turns
 * around after being stuck. Once it gains a target it plays a sound and switches to RaptorAttack.
 */
using UnityEngine;

public class RaptorWander : FState<BaseCreature> {

    private const float MAX_WALL_TIME = 2f;

    public static RaptorWander i = new RaptorWander();

    public void doEnter(FSM<BaseCreature> fsm, Raptor entity) {
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0f;
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Raptor entity, TraceResult trace) {

        //Wander than his heart desires

        if (trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2) {
            entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
        }

        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, Raptor entity) {

        //Keep tracking if he is stuck on a wall
        if (entity.lastTrace.collision.x) {
            entity.wallGrindTime += gc.system.tick;
            // Past two seconds of wall contact, each tick has a 50% chance to turn; Mathf.Sign of
            // zero is 1, so a stationary raptor turns left.
            if (entity.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5) {
                entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -Mathf.Sign(entity.scriptedEntity.accel.x);
                entity.wallGrindTime = 0f;
            }
        }

        //Reset stuck timer
        else {
            entity.wallGrindTime = 0f;
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Raptor entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
        //Attack if you go and threaten us

        if (newTarget != null) {
            entity.PlaySound("369C170A-0C5B-A9FE-F0D0-9E42CFD87052", true);
            fsm.ChangeState(RaptorAttack.i);
        }

    }

}
