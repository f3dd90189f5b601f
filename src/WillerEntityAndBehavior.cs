/*
 * Steering AI for the worm. WillerWander drifts slowly until check sees an entity of the worm's
 * target type, then switches to WillerFollow, which pursues the most hated target at higher speed.
 * WillerGlobalAttach runs alongside either state. When a player activates the worm and it has no
 * current target, that player becomes the target.
 */
using UnityEngine;

///////////State Machine for Willer Worm
//Follow //States
public class WillerFollow : FState<BaseCreature>
{
    public static WillerFollow i = new WillerFollow();

    public void doEnter(FSM<BaseCreature> fsm, WillerWorm WillerWorm)
    {
        WillerWorm.willerFollow = true;        
        UpdatePursuit(fsm, WillerWorm.MostHated);
        WillerWorm.SetAnimation("animation");
        // Follow speed is 4, twice the wander speed set in WillerWander and at init.
        fsm.agent.scriptedEntity.nav.maxSpeed = 4;
        WillerWorm.PlaySound("Sounds/BigWorm/WormWake", true);
    }
    public void doExecute(FSM<BaseCreature> fsm, WillerWorm WillerWorm)//Willer Follows
    {
        // Pursuit ends when the target is gone or more than 30 units away. SetAggro(null) clears
        // the target and already switches to WillerWander.
        if (WillerWorm.MostHated == null || Vector2.Distance(WillerWorm.scriptedEntity.pos, WillerWorm.MostHated.GetPosition()) > 30f)
        {
            WillerWorm.SetAggro(null);
            fsm.ChangeState(WillerWander.i);
        }
        else
        {
            UpdatePursuit(fsm, WillerWorm.MostHated);
        }
    }
    private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
    {
        // Only EoSEntity targets change steering; other target kinds keep the earlier
        // configuration.
        if (target is EoSEntity)
        {
            EoSEntity final = (EoSEntity)target;
            fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration() { pursuitNav = final.nav, pursuitPower = 5f, wanderRadius = 5f, wanderDistance = 2f, wanderJitter = 0.4f, wanderPower = 2.5f });
        }
    }
}

public class WillerWander : FState<BaseCreature>
{
    public static WillerWander i = new WillerWander();

    public void doEnter(FSM<BaseCreature> fsm, WillerWorm willerworm)
    {
        willerworm.willerFollow = false;
        willerworm.SetAnimation("animationIdle");
        fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration() { wanderRadius = 15f, wanderDistance = 0.5f, wanderJitter = 0.15f, wanderPower = 1.5f });//wander
        fsm.agent.scriptedEntity.nav.maxSpeed = 2.0f;
    }

    public void check(FSM<BaseCreature> fsm, WillerWorm willerworm, Entity other)
    {
        // Matching is by entity type ID only, so any entity of the worm's target type triggers a
        // chase.
        if (other.entityTypeID == willerworm.TargetEntityTypeID)
        {
            willerworm.SetMostHated(other as IAggroTarget);
            fsm.ChangeState(WillerFollow.i);
        }
    }
}
public class WillerGlobalAttach : FState<BaseCreature>
{
    public static WillerGlobalAttach i = new WillerGlobalAttach();

    //Events
    public void OnActivated(FSM<BaseCreature> fsm, WillerWorm WillerWorm, PlayerEntity other)
    {
        if (WillerWorm.MostHated == null)
        {
            WillerWorm.SetAggro(other);
        }
    }
}
