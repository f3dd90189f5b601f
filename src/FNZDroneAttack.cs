/*
 * Drives an FNZDrone while it has a hated target. On entry it starts the attack loop sound, aims
 * pursuit steering at the target, raises top speed and switches animation. Each tick it moves the
 * pursuit offset to the drone's side of the target, now and then kicks the drone in a random
 * direction, and fires an area pulse whenever the fire timer runs out. Losing the target hands
 * control back to the wander state. The state object and its steering configuration are static, so
 * every drone in this state reads and writes the same configuration.
 */
using UnityEngine;
using Jurassic;

public class FNZDroneAttack : FState<BaseCreature>
{
	public FNZDroneAttack() {}

	//Static Reference
	public static FNZDroneAttack i = new FNZDroneAttack();  
	
	/// <summary>
	/// doExecute overwrites pursuitOffset.x on every tick, so only the y of -4 and the other fields
	/// last from this initializer.
	/// </summary>
	private static SteeringConfiguration steeringConfig = new SteeringConfiguration{pursuitOffset = new Vector2(4f,-4f),pursuitPower = 10,  wanderRadius = 15, wanderDistance = 2f, wanderJitter = 1f, wanderPower=7f};
	
	public void doEnter(FSM<BaseCreature> fsm, FNZDrone entity)
	{
		entity.PlayLoop("AttackLoop");
		
		UpdatePursuit(fsm, entity.MostHated);
		
		// This replaces the 2 set at init; the wander state sets 5 again when it is entered.
		fsm.agent.scriptedEntity.nav.maxSpeed = 10;
		
		entity.SetAnimation("AnimationAttack");
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, FNZDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		
        if (newTarget != null)
        {
			UpdatePursuit(fsm, newTarget);
        }else{
            fsm.ChangeState(FNZDroneWander.i);
		}
	}
	
	public void doExecute(FSM<BaseCreature> fsm, FNZDrone entity)
	{
		
		if(entity.MostHated is EoSEntity)
		{
			EoSEntity target = (EoSEntity)entity.MostHated;
			
			
			steeringConfig.pursuitNav = target.nav;
				
			// Example: drone at x=12 and target at x=20 gives Sign(-8) * 5 = -5, so the drone aims
			// 5 units to its own side of the target.
			steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - target.pos.x) * 5f;
			
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
			
			if(entity.MovementShake.expired())
			{
				// Velocity is replaced, not added to: a random direction at speed 25, once per
				// MovementShake period.
				entity.scriptedEntity.vel = BaseCreature.rand.Direction() * 25;
				
				entity.MovementShake.reset();
			}
			
		}
		
		// The pulse check runs for any target type, not only for EoSEntity targets.
		if(entity.fireTimer.expired())
		{
			entity.AoEPulse ();
			
			entity.fireTimer.reset();
		}
	}
	
	private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target) 
	{
		
		if(target is EoSEntity)
		{
			EoSEntity entity = (EoSEntity)target;
			
			steeringConfig.pursuitNav = entity.nav;
			
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		}
    }
}
