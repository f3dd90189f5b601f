/*
 * Wander state for the drone. On entry it stops the flutter sound, applies a slow wander steering
 * setup with max speed 5 and plays the walk animation. It switches to attack as soon as any target
 * becomes most hated.
 */
using UnityEngine;

public class ANCDroneWander : FState<BaseCreature> {
	
    public static ANCDroneWander i = new ANCDroneWander();

    public ANCDroneWander() {}

	public void doEnter (FSM<BaseCreature> fsm, ANCDrone nautilus) {
        nautilus.StopLoop(Strings.Sounds.flutter);
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration() {
			wanderRadius = 10,
            wanderDistance = 1,
            wanderJitter = 0.25f,
            wanderPower = 1
		});
        fsm.agent.scriptedEntity.nav.maxSpeed = 5;
        nautilus.SetAnimation(Strings.Animation.walk);
	}
	
	public void OnHateChange (FSM<BaseCreature> fsm, ANCDrone entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if(newTarget != null) 
			fsm.ChangeState(ANCDroneAttack.i);
	}
}
