/*
 * The snail's idle state. It walks at WANDER_SPEED, always hops at walls while standing and at
 * random intervals turns and hops. Any new hate target switches it to SnailAttack.
 */
using System;
using Lidgren.Network;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using XInputDotNetPure;

public class SnailWander : FState<BaseCreature>
{
    public static SnailWander i = new SnailWander();
    public void doEnter(FSM<BaseCreature> fsm, Snail entity)
    {
        // Starts a fresh wander stretch of Range(2, 15) before setting the speed.
        entity.changeWanderTime(entity);
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
    }

    public void collideTerrain(FSM<BaseCreature> fsm, Snail entity, TraceResult trace)
    {
        if (trace.collision.x && entity.scriptedEntity.standing)
        {
            entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
        }
    }

    public void doExecute(FSM<BaseCreature> fsm, Snail entity)
    {
        if (entity.wanderVariance.expired())
        {
            // Once the stretch is over, each tick rolls Range(1, 6) and only a 1 acts. Other rolls
            // leave the timer expired, so the roll repeats on the next tick.
            int randomNumber = BaseCreature.rand.Range(1,6);
            if (randomNumber == 1)
            {
                if (entity.jumpTimer.expired())
                {
                    if (entity.scriptedEntity.standing) entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.pos.x - entity.scriptedEntity.pos.x);

                    if (entity.scriptedEntity.standing)
                    {
                        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -Mathf.Sign(entity.scriptedEntity.accel.x);
                        entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
                        entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
                    }
                    
                }
                // A new stretch starts after a roll of 1, even when the jump timer blocked the
                // hop.
                entity.changeWanderTime(entity);
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, Snail entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null) fsm.ChangeState(SnailAttack.i);
    }
}
