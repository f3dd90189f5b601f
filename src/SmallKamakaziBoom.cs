/*
 * Global FSM state that decides when the kamikaze drone blows up. Entering sets a random lifetime.
 * On each tick after the first landing and the post-landing buffer, KillMe runs if the hated
 * target is within 4 units or the lifetime has run out.
 */
using System;
using Lidgren.Network;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using XInputDotNetPure;

public class SmallKamakaziBoom : FState<BaseCreature>
{

    public static SmallKamakaziBoom i = new SmallKamakaziBoom();
    public void doEnter(FSM<BaseCreature> fsm, SmallKamakaziDrone entity)
    {
        entity.exploidTimeBuffer.reset();

        entity.lifeTimer.set(BaseCreature.rand.Range(8f, 12f));      
    }

    public void doExecute(FSM<BaseCreature> fsm, SmallKamakaziDrone entity)
    {
        if (entity.hasFirstLanded && entity.exploidTimeBuffer.expired())
        {
            if (entity.MostHated != null && Vector2.Distance(entity.scriptedEntity.GetPosition(), entity.MostHated.GetPosition()) < 4f)
            {
                entity.KillMe();
            }
    
            if (entity.lifeTimer.expired())
            {
                entity.KillMe();
            }
        }
    }
}
