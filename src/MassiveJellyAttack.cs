/*
 * Chase behaviour for the massive jelly. On entry and every tick it points the shared steering
 * config at the target, offset toward the jelly's own side, at max speed 10. It fires each time
 * fireTimer expires. Losing the target returns it to wander.
 */
using UnityEngine;
using Jurassic.Compiler;

public class MassiveJellyAttack : FState<BaseCreature>
{
	public static MassiveJellyAttack i = new MassiveJellyAttack();
	public MassiveJellyAttack() { }
	
	/// <summary>
	/// Static and shared by every jelly; UpdatePursuit overwrites the pursuit target and offset
	/// before each use.
	/// </summary>
	static SteeringConfiguration steeringConfig = new SteeringConfiguration
	{
		pursuitOffset = new Vector2(9,-2),
		pursuitPower = 10,
		wanderRadius = 15f,
		wanderDistance = 2.0f,
		wanderJitter = 1f,
		wanderPower = 7f,
	};

	public void doEnter (FSM<BaseCreature> fsm, MassiveJelly entity)
	{
		UpdatePursuit(fsm, entity.MostHated, entity);
		fsm.agent.scriptedEntity.nav.maxSpeed = 10;
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, MassiveJelly entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			UpdatePursuit(fsm, newTarget, entity);
		}
		else
		{
			fsm.ChangeState(MassiveJellyWander.i);
		}
	}
	
	public void doExecute (FSM<BaseCreature> fsm, MassiveJelly entity)
	{
		UpdatePursuit (fsm, entity.MostHated, entity);

		if (entity.fireTimer.expired())
		{
			entity.fireTimer.reset();
			entity.Fire();
		}
	}

	void UpdatePursuit(FSM<BaseCreature> fsm, IAggroTarget target, MassiveJelly entity)

	{
		if (target == null)
			return;
		if (target is EoSEntity)
		{
			EoSEntity eoa = (EoSEntity)target;
			steeringConfig.pursuitNav = eoa.nav;
			Vector2 offset = new Vector2(-5,-5);

			// The offset stays (-5, -5) when the target is at or right of the jelly and becomes
			// (5, -5) when it is left. Either way the pursuit point is on the jelly's side of the
			// target.
			if (eoa.pos.x < entity.scriptedEntity.pos.x)
				offset.x *= -1;
			steeringConfig.pursuitOffset = offset;
			fsm.agent.scriptedEntity.nav.SetConfiguration(steeringConfig);
		}
	}
}
