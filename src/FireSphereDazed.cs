/*
 * Stuns a FireSphere for dazedTime seconds with jittery wander steering at a random speed from
 * dazedSpeedRange. Afterwards it returns to wander if it came from wander, and to attack
 * otherwise.
 */
using UnityEngine;
using System;
using Jurassic;


public class FireSphereDazed : FState<BaseCreature>
{
	public FireSphereDazed() {}

	//Static Reference
	public static FireSphereDazed i = new FireSphereDazed();
	
	
	public void doEnter(FSM<BaseCreature> fsm, FireSphere entity)
	{
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{wanderRadius = 14, wanderDistance = 1.2f, wanderJitter = 0.7f, wanderPower=5f});
		
		fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(entity.dazedSpeedRange.x, entity.dazedSpeedRange.y);
		entity.dazedTimer.set(entity.dazedTime);
	}

	public void doExecute(FSM<BaseCreature> fsm, FireSphere entity)
	{
		if(entity.dazedTimer.expired())
		{
			// Any previous state other than wander leads to attack.
			if(fsm.LastState == FireSphereWander.i)
			{
				fsm.ChangeState(FireSphereWander.i);
			}else{
				fsm.ChangeState(FireSphereAttack.i);
			}
		}
	}
}
