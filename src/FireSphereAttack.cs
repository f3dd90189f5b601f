/*
 * Attack state for FireSphere. On entry it pursues the most hated target at a random speed taken
 * from pursuteSpeedRange and resets the wall-grind time. collideTerrain records each terrain hit,
 * and 0.75 seconds of wall contact in total sends the sphere to the dazed state. Losing the target
 * returns it to wander.
 */
using UnityEngine;
using System;
using Jurassic;

public class FireSphereAttack : FState<BaseCreature>
{
	public FireSphereAttack() {}

	//Static Reference
	public static FireSphereAttack i = new FireSphereAttack();  
	
	public void doEnter(FSM<BaseCreature> fsm, FireSphere entity)
	{
		// This wander-only configuration stays in place unless UpdatePursuit replaces it, which
		// happens only for an EoSEntity target.
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{wanderRadius = 10f, wanderDistance = 1f, wanderJitter = 0.25f, wanderPower=1f});
		UpdatePursuit(fsm, entity.MostHated);
		
		fsm.agent.scriptedEntity.nav.maxSpeed = BaseCreature.rand.Range(entity.pursuteSpeedRange.x, entity.pursuteSpeedRange.y);
		
		entity.wallGrindTime = 0;
		
		entity.SetAnimation("AnimationAttack");
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, FireSphere entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		
        if (newTarget != null)
        {
			UpdatePursuit(fsm, newTarget);
        }else{
            fsm.ChangeState(FireSphereWander.i);
		}
	}
	
	public void collideTerrain(FSM<BaseCreature> fsm, FireSphere entity, TraceResult trace)
	{
		entity.lastTrace = trace;
	}
	
	public void doExecute(FSM<BaseCreature> fsm, FireSphere entity)
	{
		
		
		// wallGrindTime is reset only on entering this state, so short touches add up: three
		// contacts of 0.25 seconds each reach 0.75 and daze the sphere.
		if(entity.lastTrace.collision.x || entity.lastTrace.collision.y)
		{
			entity.wallGrindTime += gc.system.tick;
			
			
			//Only hit a wall if you draw back to hit it, otherwise dragging your back on the wall causes it to detonate.
			if(entity.wallGrindTime >= 0.75f)
			{
				fsm.ChangeState(FireSphereDazed.i);
			}
		}
	}
	
	private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target) 
	{
		
		if(target is EoSEntity)
		{
			EoSEntity entity = (EoSEntity)target;
			
			fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{pursuitNav = entity.nav ,pursuitPower = 10f,  wanderRadius = 10f, wanderDistance = 1f, wanderJitter = 0.25f, wanderPower=1f});
		}
    }
}
