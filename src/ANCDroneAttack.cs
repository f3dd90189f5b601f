/*
 * Attack state for the drone. On entry it aims its steering at the most hated entity, raises its
 * max speed to 10 and plays the attack animation. On each tick it pursues from one side, jolts its
 * velocity when the shake timer runs out and fires when the fire timer runs out. When hate has no
 * target left, it returns to wander.
 */
using UnityEngine;

public class ANCDroneAttack : FState<BaseCreature> {
	
	public static ANCDroneAttack i = new ANCDroneAttack();
	
	public ANCDroneAttack() {
	
    }
    
	/// <summary>
	/// This static configuration is shared by every drone in this state. Each call writes its own
	/// pursuit target and offset into it just before passing it to SetConfiguration.
	/// </summary>
	private static SteeringConfiguration steeringConfig = new SteeringConfiguration() {
		pursuitOffset = new Vector2(12, -2),
		pursuitPower = 10,
		wanderRadius = 15,
		wanderDistance = 2,
		wanderJitter = 1,
		wanderPower = 7
	};
	
	public void doEnter (FSM<BaseCreature> fsm, ANCDrone entity) {
		UpdatePursuit(fsm, entity.MostHated);
		fsm.agent.scriptedEntity.nav.maxSpeed = 10f;
        entity.SetAnimation(Strings.Animation.attack);
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, ANCDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		if(newTarget != null)
			UpdatePursuit(fsm, newTarget);
		else 
			fsm.ChangeState(ANCDroneWander.i);
	}
	
	/// <summary>
	/// Most hated targets that are not EoSEntity are ignored, so a tick with such a target does
	/// nothing.
	/// </summary>
	public void doExecute (FSM<BaseCreature> fsm, ANCDrone entity) {
		// Everything must be an entity
		if(entity.MostHated is EoSEntity) {
			EoSEntity host = (EoSEntity)entity.MostHated;
			steeringConfig.pursuitNav = host.nav;		
			// Make offset away from target dependent where we are in relation
			steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - host.pos.x) * 10;
			
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
			
			if(entity.MovementShake.expired()) {
				// Sets the velocity directly to 25 in a random direction, which gives an erratic
				// dodge.
				entity.scriptedEntity.vel = BaseCreature.rand.Direction() * 25f;
				entity.MovementShake.reset();
			}
			
			if(entity.fireTimer.expired()) {
				entity.Fire();
				entity.fireTimer.reset();
			}
		}
	}

	/// <summary>
	/// A target that is not an EoSEntity leaves the previous steering configuration in place.
	/// </summary>
	private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target) {
		// Everything must be an entity
		if(target is EoSEntity) {
			EoSEntity host = (EoSEntity)target;
			steeringConfig.pursuitNav = host.nav;		
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		}
	}
}
