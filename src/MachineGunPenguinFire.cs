/*
 * Firing burst: on entry it drops facing logic, restarts sprayTime and raises max speed to 10.
 * While sprayTime runs it fires once each time fireTimer expires. When it ends it restarts
 * fireCoolDown, clears enemyAngle and returns to attack, or to wander if no target remains.
 */
using UnityEngine;

public class MachineGunPenguinFire : FState<BaseCreature>
{
	public static MachineGunPenguinFire i = new MachineGunPenguinFire();
	public MachineGunPenguinFire() { }

	static SteeringConfiguration steeringConfig = new SteeringConfiguration
	{
		pursuitOffset = new Vector2(5,-5),
		pursuitPower = 10,
		wanderRadius = 10f,
		wanderDistance = 1.0f,
		wanderJitter = 0.25f,
		wanderPower = 1f,
	};

	public void doEnter (FSM<BaseCreature> fsm, MachineGunPenguin entity)
	{
		entity.PlayLoop("Hover");
		entity.faceMostHated = false;
		entity.faceVelocity = false;
		entity.sprayTime.reset();
		fsm.agent.scriptedEntity.nav.maxSpeed = 10;
	}

	public void doExecute (FSM<BaseCreature> fsm, MachineGunPenguin entity)
	{

		
		if (!entity.sprayTime.expired())
		{
			if (entity.fireTimer.expired())
			{
				entity.fireTimer.reset();
				entity.Fire();
			}
		}
		else
		{
			// Restarting the cooldown here stops the attack state from re-entering fire at once.
			entity.fireCoolDown.reset();
			entity.enemyAngle = 0;
			if (entity.MostHated == null)
			{
				fsm.ChangeState(MachineGunPenguinWander.i);
			}
			else
			{
				fsm.ChangeState(MachineGunPenguinAttack.i);
			}
		}
	}
}
