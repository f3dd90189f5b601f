/// <summary>
/// Shared idle state for hornet drones. It applies a slow, low-power wander steering at speed 5
/// with the flying animation and switches to attack when a drone gains a hate target. Losing hate
/// is ignored here.
/// </summary>
public class HornetDroneWander : FState<BaseCreature> {

	public static HornetDroneWander i = new HornetDroneWander();

	public void doEnter (FSM<BaseCreature> fsm, HornetDrone entity) {
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration {
			wanderRadius = 10f,
			wanderDistance = 1f,
			wanderJitter = 0.25f,
			wanderPower = 1f
		});

		fsm.agent.scriptedEntity.nav.maxSpeed = 5f;

		entity.SetAnimation("eye_flyer_flying_anim");
	}
	
	public void OnHateChange (FSM<BaseCreature> fsm, HornetDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
		if (newTarget != null) {
			fsm.ChangeState(HornetDroneAttack.i);
		}
	}
}
