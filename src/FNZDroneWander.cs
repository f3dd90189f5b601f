/*
 * Idle behaviour for FNZDrone: entering stops the attack loop and sets slow, gentle wander
 * steering with the idle animation, and any new hated target moves it to the attack state.
 */
using UnityEngine;
using Jurassic;

public class FNZDroneWander : FState<BaseCreature>
{
	public FNZDroneWander() {}

	//Static Reference
	public static FNZDroneWander i = new FNZDroneWander();  
	
	public void doEnter(FSM<BaseCreature> fsm, FNZDrone entity)
	{
		entity.StopLoop("AttackLoop");
		
		// The new configuration has no pursuit target, so the attack state's pursuit is dropped.
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{wanderRadius = 10f, wanderDistance = 1f, wanderJitter = 0.25f, wanderPower=1f});
		
		fsm.agent.scriptedEntity.nav.maxSpeed = 5;
		
		entity.SetAnimation("AnimationIdle");
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, FNZDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		
        if (newTarget != null)
        {
            fsm.ChangeState(FNZDroneAttack.i);
        }
	}
}
