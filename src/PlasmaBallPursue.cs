/*
 * Chasing state for a plasma ball. On entry and on every target change it steers toward the hated
 * target's navigation using pursuit plus wander. It falls back to PlasmaBallStart when the target
 * is lost.
 */
using UnityEngine;
using Lidgren.Network;


public class PlasmaBallPursue : FState<BaseCreature>
{
    #region Singleton

    public static PlasmaBallPursue i = new PlasmaBallPursue();

    #endregion

    public void doEnter(FSM<BaseCreature> fsm, PlasmaTreeBall entity)
    {
        UpdatePursuit(fsm,entity.MostHated);
        // Clears the downward push set by PlasmaBallStart so steering alone moves the ball; speed
        // is capped at 10.
        entity.scriptedEntity.accel = Vector2.zero;
        fsm.agent.scriptedEntity.nav.maxSpeed = 10;
    }

    public void OnHateChange(FSM<BaseCreature> fsm, PlasmaTreeBall entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        if (newTarget != null)
        {
            UpdatePursuit(fsm, newTarget);
        }
        else
        {
            fsm.ChangeState(PlasmaBallStart.i);
        }
    }

    void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        // Only EoSEntity targets reconfigure steering. Any other target, or null, leaves the
        // previous configuration in place.
        if (target is EoSEntity)
        {
            EoSEntity target2 = (EoSEntity)target;
            fsm.agent.scriptedEntity.nav.SetConfiguration(
            new SteeringConfiguration()
            {
                pursuitNav = target2.nav,
                pursuitPower = 10.0f,
                wanderRadius = 5.0f,
                wanderDistance = 1.0f,
               
                wanderJitter = .85f,
                wanderPower = 10.0f
            });
        }
    }
}
