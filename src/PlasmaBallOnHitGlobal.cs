/*
 * Global state for a plasma ball: check kills the ball when the other entity is of player type,
 * and doExecute kills it once its lifeTimer expires.
 */
using UnityEngine;
using Lidgren.Network;

public class PlasmaBallOnHitGlobal : FState<BaseCreature>
{
    #region Singleton

    public static PlasmaBallOnHitGlobal i = new PlasmaBallOnHitGlobal();

    #endregion


    public void check(FSM<BaseCreature> fsm, PlasmaTreeBall entity, Entity other)
    {
        if (other.entityTypeID == EntityType.Player)
        {
            entity.KillMe();
        }
    }

    public void doExecute(FSM<BaseCreature> fsm, PlasmaTreeBall entity)
    {
        if (entity.lifeTimer.expired())
        {
            entity.KillMe();
        }
    }
}
