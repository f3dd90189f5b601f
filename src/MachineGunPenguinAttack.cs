/*
 * Attack behaviour for the machine gun penguin. On entry it faces its most hated target, hovers
 * and pursues at max speed 5. Each tick it re-aims the steering offset so the penguin holds a spot
 * 15 units diagonally off the target, on the side it is already on. Once the fire cooldown has
 * expired and the target is within 30 units, it stores the angle to the target and switches to the
 * fire state. Losing the target sends it back to wander.
 */
using UnityEngine;

public class MachineGunPenguinAttack : FState<BaseCreature>
{
	public static MachineGunPenguinAttack i = new MachineGunPenguinAttack();
	public MachineGunPenguinAttack() { }

	/// <summary>
	/// Static, so one config object is shared by every penguin using this state. Pursuit target and
	/// offset are overwritten before each SetConfiguration call.
	/// </summary>
	static SteeringConfiguration steeringConfig = new SteeringConfiguration
	{
		pursuitOffset = new Vector2(5,-15),
		pursuitPower = 10,
		wanderRadius = 10f,
		wanderDistance = 1.0f,
		wanderJitter = 0.25f,
		wanderPower = 1f,
	};

	public void doEnter (FSM<BaseCreature> fsm, MachineGunPenguin entity)
	{
		entity.faceMostHated = true;
		entity.faceVelocity = true;
		entity.PlayLoop("Hover");
		// MostHated may be null here; UpdatePursuit then leaves the steering as it was.
		UpdatePursuit(fsm, entity.MostHated);
		fsm.agent.scriptedEntity.nav.maxSpeed = 5;
	}

	public void OnHateChange(FSM<BaseCreature> fsm, MachineGunPenguin entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			UpdatePursuit(fsm, newTarget);
		}
		else
		{
			fsm.ChangeState(MachineGunPenguinWander.i);
		}
	}

	public void doExecute (FSM<BaseCreature> fsm, MachineGunPenguin entity)
	{
		// Targets that are not EoSEntity get no steering updates and never trigger firing.
		if (entity.MostHated is EoSEntity)

		{
			EoSEntity hated = (EoSEntity)entity.MostHated;
			steeringConfig.pursuitNav = hated.nav;
			// Unity's Mathf.Sign returns 1 for zero, so each axis is always ±15. A penguin at (40,
			// 10) with a target at (20, 30) gets offset (15, -15).
			steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - hated.pos.x) * 15;
			steeringConfig.pursuitOffset.y = Mathf.Sign(entity.scriptedEntity.pos.y - hated.pos.y) * 15;
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);

			if (entity.fireCoolDown.expired() && Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < 30)
			{

					Vector2 diff = entity.MostHated.GetPosition() - entity.scriptedEntity.pos;
					// Atan2 takes (x, y) here, so the angle is measured from +y toward +x: a
					// target straight right gives 90, straight up gives 0.
					entity.enemyAngle = Mathf.Atan2(diff.x, diff.y) * Mathf.Rad2Deg;
					fsm.ChangeState(MachineGunPenguinFire.i);
				
			}
		}
	}

	/// <summary>
	/// The is test is false for null as well, so no target means no configuration change.
	/// </summary>
	void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
	{
		if (target is EoSEntity)
		{
			EoSEntity eoa = (EoSEntity)target;
			steeringConfig.pursuitNav = eoa.nav;
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		}
	}
}
