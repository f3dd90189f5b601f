/*
 * Shared attack state for hornet drones. While the most hated target is an EoSEntity, each execute
 * points the pursuit steering at it and keeps the drone 15 units to whichever side it is on. It
 * jolts the drone randomly every 1.5 s and runs a cooldown/burst firing cycle. Losing all hate
 * switches back to wandering.
 */
using UnityEngine;

public class HornetDroneAttack : FState<BaseCreature> {

	/// <summary>
	/// One static configuration shared by every drone in this state. Each execute rewrites the
	/// pursuit target and offset before applying it.
	/// </summary>
	private static SteeringConfiguration steeringConfig = new SteeringConfiguration() {
		pursuitOffset = new Vector2(24f, -5f),
		pursuitPower = 10f,

		wanderRadius = 15f,
		wanderDistance = 2f,
		wanderJitter = 1f,
		wanderPower = 7f
	};
	
	public static HornetDroneAttack i = new HornetDroneAttack();

	public void doEnter (FSM<BaseCreature> fsm, HornetDrone entity) {
		this.UpdatePursuit(fsm, entity.MostHated);
		fsm.agent.scriptedEntity.nav.maxSpeed = 10f;
		entity.SetAnimation("eye_flyer_attack_anim");
	}

	public void OnHateChange (FSM<BaseCreature> fsm, HornetDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		if (newTarget != null) {
			this.UpdatePursuit(fsm, newTarget);
		} else {
			fsm.ChangeState(HornetDroneWander.i);
		}
	}

	public void doExecute (FSM<BaseCreature> fsm, HornetDrone entity) {
		if(entity.MostHated is EoSEntity){
			EoSEntity iPursue = (EoSEntity)entity.MostHated;
			steeringConfig.pursuitNav = iPursue.nav;
			// Keeps the drone on its current side, for example a drone at x=40 and a target at
			// x=30 gives +15.
			steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - iPursue.pos.x) * 15f;
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
			
			if (entity.MovementShake.expired()) {
				entity.scriptedEntity.vel = BaseCreature.rand.Direction() * 25;
				entity.MovementShake.reset();
			}
			
			// During the cooldown the burst timer keeps restarting, so the 0.5 s burst begins when
			// the cooldown ends. Shots come every 0.15 s, and the cooldown restarts when the burst
			// ends.
			if (entity.fireCoolDown.expired()) {
				if (!entity.fireTime.expired()) {
					if (entity.fireRate.expired()) {
						entity.Fire();
						entity.fireRate.reset();
					}
				} else {
					entity.fireCoolDown.reset();
				}
			} else {
				entity.fireTime.reset();
			}
		}
	}

	private void UpdatePursuit (FSM<BaseCreature> fsm, IAggroTarget target) {
		if(target is EoSEntity){
			EoSEntity iPursue = (EoSEntity)target;
			steeringConfig.pursuitNav = iPursue.nav;
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		}
	}
}
