/*
 * The drone's chase state. It steers toward its most hated target while standing and jumps when
 * blocked by a wall or, at random intervals, when the target is over 3 units above. It flips
 * direction after grinding a wall too long. collideTerrain stores the last trace so doExecute can
 * tell whether the drone is against a wall, and losing the target returns to
 * SmallKamakaziDroneWander.
 */
using Lidgren.Network;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using XInputDotNetPure;

public class SmallKamakaziDroneAttack : FState<BaseCreature>
{
    private const float MAX_WALL_TIME = 1.0f;
    private const float PLAYER_OFFSET = 3.0f;

    public static SmallKamakaziDroneAttack i = new SmallKamakaziDroneAttack();
    public void doEnter(FSM<BaseCreature> fsm, SmallKamakaziDrone entity)
    {
       // Keeps the current heading at chase speed; Mathf.Sign returns 1 for 0, so a zero accel.x
       // becomes positive.
       entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
       entity.wallGrindTime = 0f;
       entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
    }

    public void collideTerrain(FSM<BaseCreature> fsm, SmallKamakaziDrone entity, TraceResult trace)
    {
        if (trace.collision.x && entity.scriptedEntity.standing)
        {
            entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);
        }

        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, SmallKamakaziDrone entity)
    {

        if (entity.lastTrace.collision.x)
        {
            // Accumulates tick time while against a wall; after MAX_WALL_TIME the heading reverses
            // and the count restarts.
            entity.wallGrindTime += gc.system.tick;
            if (entity.wallGrindTime >= MAX_WALL_TIME)
            {
                entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;
                entity.wallGrindTime = 0f;
            }
        } 
        else
        {

            entity.wallGrindTime = 0f;

            if (entity.MostHated != null)
            {
                if (entity.scriptedEntity.standing) entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);

                if (entity.scriptedEntity.standing)
                {
                    // Jumps use negative y velocity, so a target whose y is more than
                    // PLAYER_OFFSET below the drone's counts as above it.
                    if (entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - PLAYER_OFFSET)
                    {
                        if (entity.jumpTimer.expired())
                        {
                            // Each expiry of the jump timer gives about a 70% chance to jump, and
                            // the timer is rearmed for 0–2 either way.
                            if (BaseCreature.rand.NextDouble() > 0.3)
                            {
                              entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);
                            }

                            entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
                        }
                    }
                }
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, SmallKamakaziDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget == null) fsm.ChangeState(SmallKamakaziDroneWander.i);
    }

    public float TheJumpPower(float powerVariance, SmallKamakaziDrone entity)
    { 
        // Base jumpPower plus up to 20; e.g. a base of 30 gives 30 to 50.
        var jumpPower = entity.CreatureData.jumpPower + (float)(BaseCreature.rand.NextDouble() * 20d);
        return jumpPower;
    }
}
