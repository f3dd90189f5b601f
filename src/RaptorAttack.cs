/*
 * Chase state for a raptor, run by a state machine over BaseCreature. Entry rolls random speed
 * caps and a jump delay. collideTerrain stores every terrain trace in lastTrace, and the next
 * doExecute reads it to tell whether the raptor is grinding against a wall. Otherwise doExecute
 * steers toward the most hated target through a repeating cycle of cooldown, speed burst and
 * re-roll, and hops when the target is higher up. Losing the target hands control back to
 * RaptorWander.
 */
using UnityEngine;

public class RaptorAttack : FState<BaseCreature> {

    private const float MAX_WALL_TIME = 1f;
    private const float PLAYER_OFFSET = 3f; //Minimum amount above player to jump towards
    public static RaptorAttack i = new RaptorAttack();

    public void doEnter(FSM<BaseCreature> fsm, Raptor entity) {
        // Keeps the current heading but sets its size to CHASE_SPEED; Mathf.Sign returns 1 for
        // zero, so a raptor at rest starts chasing to the right.
        entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.scriptedEntity.maxVel = new Vector2(BaseCreature.rand.Next(4, 7), 20f);
        entity.maxXvel = BaseCreature.rand.Next(8, 15);
        entity.BURST_SPEED = BaseCreature.rand.Range(15f, 25f);
        entity.wallGrindTime = 0f;
        entity.jumpTimer.set(BaseCreature.rand.NextDouble() * 2d);
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Raptor crab, TraceResult trace) {

        //Jump when running into a wall
        if (trace.collision.x && crab.scriptedEntity.standing) {
            // Negative y is upward, so this lifts the raptor over the wall it hit.
            crab.scriptedEntity.vel.y = -TheJumpPower(20f, crab);
        }

        crab.lastTrace = trace;

    }

    public void doExecute(FSM<BaseCreature> fsm, Raptor entity) {

        //Prevent getting stuck on walls
        if (entity.lastTrace.collision.x) {
            entity.wallGrindTime += gc.system.tick;
            // After one second of unbroken wall contact the acceleration flips and the raptor runs
            // the other way.
            if (entity.wallGrindTime >= MAX_WALL_TIME) {
                entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;
                entity.wallGrindTime = 0f;
            }
        }
        //Chase and jump
        else {
            entity.wallGrindTime = 0f;
            if (entity.MostHated != null) {
                if (entity.scriptedEntity.standing) {
                    // During the cooldown the raptor runs at plain chase speed toward the target,
                    // and burstOfSpeed is reset each tick so the burst is timed from the end of
                    // the cooldown.
                    if (!entity.burstCoolDown.expired()) {
                        entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);
                        entity.burstOfSpeed.reset();
                    } else if (!entity.burstOfSpeed.expired()) {
                        entity.scriptedEntity.maxVel = new Vector2(entity.maxXvel, 20f);
                        entity.scriptedEntity.accel.x = (entity.CHASE_SPEED + entity.BURST_SPEED) * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);
                    } else {
                        // With both timers run out, the normal cap returns and the next cycle is
                        // rolled, e.g. a 2 cooldown, then a 1.2 burst adding 9 with a cap of 17.
                        entity.scriptedEntity.maxVel = new Vector2(BaseCreature.rand.Next(4, 7), 20f);
                        entity.burstCoolDown.set(BaseCreature.rand.Next(1, 3));
                        entity.BURST_SPEED = BaseCreature.rand.Range(5f, 15f);
                        entity.burstOfSpeed.set(BaseCreature.rand.Range(0.5f, 2f));
                        entity.maxXvel = BaseCreature.rand.Next(15, 20);
                    }
                }
                if (entity.scriptedEntity.standing) {
                    // The target is more than PLAYER_OFFSET above (smaller y) and the delay is
                    // over, so the raptor jumps with 70% chance; the delay is re-rolled either
                    // way, and the rolled Next(15, 25) value is also stored in BURST_SPEED.
                    if (entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - PLAYER_OFFSET && entity.jumpTimer.expired()) {
                        if (BaseCreature.rand.NextDouble() > 0.3) {
                            entity.scriptedEntity.vel.y = -TheJumpPower(entity.BURST_SPEED = BaseCreature.rand.Next(15, 25), entity);
                        }
                        entity.jumpTimer.set(BaseCreature.rand.NextDouble() * 2d);
                    }
                }
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Raptor crab, IAggroTarget oldTarget, IAggroTarget newTarget) {
        //If he loses the target, go back to wandering

        if (newTarget == null) {
            fsm.ChangeState(RaptorWander.i);
        }

    }

    public float TheJumpPower(float powerVariance, Raptor entity) {
		// Base jump power from the creature data plus a random 0 to 20.
		return entity.CreatureData.jumpPower + (float)(BaseCreature.rand.NextDouble() * 20d);
    }
}
