/*
 * Idle state for FireSphere: gentle wander steering at a random max speed. Gaining a hated target,
 * or touching an entity whose type matches TargetEntityTypeID, moves it to attack.
 */
using UnityEngine;
using Jurassic;

public class FireSphereWander : FState<BaseCreature>
{
	public FireSphereWander() {}

	//Static Reference
	public static FireSphereWander i = new FireSphereWander();  
	
	public void doEnter(FSM<BaseCreature> fsm, FireSphere entity)
	{
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{wanderRadius = 10f, wanderDistance = 1f, wanderJitter = 0.25f, wanderPower=1f});
		
		entity.SetAnimation("AnimationIdle");
		
		fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Next(1, 4);
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, FireSphere entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		
        if (newTarget != null)
        {
            fsm.ChangeState(FireSphereAttack.i);
        }
	}
	
	public void check(FSM<BaseCreature> fsm, FireSphere entity, Entity other)
	{
		// Contact alone starts the attack, even when the aggro list has no target yet.
		if(other.entityTypeID == entity.TargetEntityTypeID)
		{
            fsm.ChangeState(FireSphereAttack.i);
		}
	}
}
