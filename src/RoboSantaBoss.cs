/*
 * Two singleton states for RoboSanta's state machine. Attack raises nav speed to 10, pursues the
 * most hated target from an offset on its own side, and jolts the creature in a random direction
 * every MovementShake period; it falls back to Wander when the hated target is cleared. Wander
 * drops speed to 5, steers toward random waypoints and fires a mortar barrage each time
 * MortarFireRate expires.
 */
using System;
using UnityEngine;

public class RoboSantaAttack : FState<BaseCreature>
{
	/// <summary>
	/// Static, so every RoboSanta shares one configuration; doExecute rewrites the pursuit target
	/// and offset before each apply for that reason.
	/// </summary>
	private static SteeringConfiguration steeringConfig = new SteeringConfiguration
	{
		pursuitOffset = new Vector2(12f, -7f),
		pursuitPower = 10f,
		wanderRadius = 15f,
		wanderDistance = 2f,
		wanderJitter = 1f,
		wanderPower = 7f
	};

	public RoboSantaAttack()
	{
	}

	public static RoboSantaAttack i = new RoboSantaAttack();

	public void doEnter(FSM<BaseCreature> fsm, RoboSanta entity)
	{
		entity.PlayLoop("nautilus:nautilus_boost_loop");
		UpdatePursuit(fsm, entity.MostHated);
		fsm.agent.scriptedEntity.nav.maxSpeed = 10f;
		entity.SetAnimation("attack");
	}

	public void OnHateChange(FSM<BaseCreature> fsm, RoboSanta entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			UpdatePursuit(fsm, newTarget);
		}
		else
		{
			fsm.ChangeState(RoboSantaWander.i);
		}
	}

	public void doExecute(FSM<BaseCreature> fsm, RoboSanta entity)
	{
		if (!(entity.MostHated is EoSEntity))
		{
			return;
		}
		EoSEntity eoSEntity = (EoSEntity)entity.MostHated;
		steeringConfig.pursuitNav = eoSEntity.nav;
		// The offset's x is +5 or -5 by which side the creature is on, so it keeps pursuing from
		// its own side; Mathf.Sign gives +1 when the x values are equal.
		steeringConfig.pursuitOffset.x = Mathf.Sign(entity.scriptedEntity.pos.x - eoSEntity.pos.x) * 5f;
		fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		if (entity.MovementShake.expired())
		{
			// Every 1.5 seconds the velocity is replaced by a random direction at speed 25.
			entity.scriptedEntity.vel = RandomExtensions.Direction(BaseCreature.rand) * 25f;
			entity.MovementShake.reset();
		}
		if (entity.fireTimer.expired())
		{
			entity.fireTimer.reset();
		}
	}

	private void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target)
	{
		if (target is EoSEntity)
		{
			EoSEntity eoSEntity = (EoSEntity)target;
			steeringConfig.pursuitNav = eoSEntity.nav;
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		}
	}
}

public class RoboSantaWander : FState<BaseCreature>
{
	public RoboSantaWander()
	{
	}

	public static RoboSantaWander i = new RoboSantaWander();

	public void doEnter(FSM<BaseCreature> fsm, RoboSanta entity)
	{
		entity.StopLoop("nautilus:nautilus_boost_loop");
		// Picks one of the four waypoints at random.
		entity.currentWayPoint = entity.roboWayPoints[RandomExtensions.Range(BaseCreature.rand, 0, 4)];
		fsm.agent.scriptedEntity.nav.maxSpeed = 5f;
		entity.SetAnimation("idle");
	}

	public void doExecute(FSM<BaseCreature> fsm, RoboSanta entity)
	{
		// Within 2 units of the current waypoint, a new random one is chosen, which may be the
		// same point.
		if (Vector2.Distance(entity.currentWayPoint, entity.scriptedEntity.pos) < 2f)
		{
			entity.currentWayPoint = entity.roboWayPoints[RandomExtensions.Range(BaseCreature.rand, 0, 4)];
		}
		// Acceleration of magnitude 3 points from the current position toward the waypoint.
		entity.scriptedEntity.accel = (-entity.scriptedEntity.GetPosition() + entity.currentWayPoint).normalized * 3f;
		if (entity.MortarFireRate.expired())
		{
			entity.MortarBarrage();
			entity.MortarFireRate.reset();
		}
	}

	public void OnHateChange(FSM<BaseCreature> fsm, RoboSanta nautilus, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
	}
}
