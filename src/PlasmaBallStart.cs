/*
 * Launch state for a plasma ball: wander steering plus a constant downward acceleration. It
 * switches to PlasmaBallPursue once trackBuffer has expired and a target is hated.
 */
using UnityEngine;
using Lidgren.Network;


public class PlasmaBallStart : FState<BaseCreature>
{
    #region Singleton

    public static PlasmaBallStart i = new PlasmaBallStart();

    #endregion
    
    public void doEnter(FSM<BaseCreature> fsm, PlasmaTreeBall entity)
    {
        fsm.agent.scriptedEntity.nav.SetConfiguration(
                new SteeringConfiguration()
                {
                    wanderRadius = 2.5f,
                    wanderDistance = 1.0f,
                    wanderJitter = .85f,
                    wanderPower = 20.0f,
                });
        fsm.agent.scriptedEntity.nav.maxSpeed = 10;

        // -Vector2.up is (0, -1), so this pushes down at 400 until PlasmaBallPursue clears it.
        Vector2 accel = -Vector2.up * 400.0f;
        entity.scriptedEntity.accel = accel;
    }

    public void doExecute(FSM<BaseCreature> fsm, PlasmaTreeBall entity)
    {
        // Checked every tick as well as on hate change, so a target already held when trackBuffer
        // expires still starts pursuit.
        if (entity.trackBuffer.expired() && entity.MostHated != null)
        {
            fsm.ChangeState(PlasmaBallPursue.i);
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, PlasmaTreeBall entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (entity.trackBuffer.expired() && newTarget != null)
        {
            fsm.ChangeState(PlasmaBallPursue.i);
        }
    }
}
