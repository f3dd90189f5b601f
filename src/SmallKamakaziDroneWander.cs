/*
 * The drone's idle state. It walks at WANDER_SPEED, usually hops when it hits a wall while
 * standing and may turn around after grinding a wall. A new hate target switches it to the attack
 * state.
 */
using Lidgren.Network;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using XInputDotNetPure;

public class SmallKamakaziDroneWander : FState<BaseCreature>
{
    private const float MAX_WALL_TIME = 2.0f;

    public static SmallKamakaziDroneWander i = new SmallKamakaziDroneWander();
    public void doEnter(FSM<BaseCreature> fsm, SmallKamakaziDrone entity)
    {
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0f;
    }

    public void collideTerrain(FSM<BaseCreature> fsm, SmallKamakaziDrone entity, TraceResult trace)
    {
        // A wall hit while standing jumps with about 80% chance, using the base jumpPower with no
        // extra.
        if (trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2)
        {
            entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
        }

        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, SmallKamakaziDrone entity)
    {
        if (entity.lastTrace.collision.x)
        {
            entity.wallGrindTime += gc.system.tick;
            // Once MAX_WALL_TIME of wall grinding has built up, each tick has a 50% chance to
            // reverse, so turning can lag past that time.
            if (entity.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5)
            {
                entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -Mathf.Sign(entity.scriptedEntity.accel.x);
                entity.wallGrindTime = 0f;
            }
        }
        else
        {
            entity.wallGrindTime = 0f;
        }
        
    }

    public void OnHateChange(FSM<BaseCreature> fsm, SmallKamakaziDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null) fsm.ChangeState(SmallKamakaziDroneAttack.i);
    }

}
