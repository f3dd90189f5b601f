/*
 * Idle behaviour for the machine gun penguin. It stops the hover loop, installs a plain wander
 * steering config at max speed 5 and plays the idle flying animation. Any non-null hate target
 * switches it to attack.
 */
using UnityEngine;

public class MachineGunPenguinWander : FState<BaseCreature>
{
	public static MachineGunPenguinWander i = new MachineGunPenguinWander();
	public MachineGunPenguinWander() { }

	public void doEnter (FSM<BaseCreature> fsm, MachineGunPenguin entity)
	{
		entity.StopLoop("Hover");
		entity.faceMostHated = true;
		entity.faceVelocity = true;
		fsm.agent.scriptedEntity.nav.SetConfiguration(new SteeringConfiguration{wanderRadius = 10, wanderDistance = 1, wanderJitter = 0.25f, wanderPower = 1});
		fsm.agent.scriptedEntity.nav.maxSpeed = 5f;
		entity.SetAnimation("IdleFly");
	}

	public void OnHateChange(FSM<BaseCreature> fsm, MachineGunPenguin entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			fsm.ChangeState(MachineGunPenguinAttack.i);
		}
	}
}
