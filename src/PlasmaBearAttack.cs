/*
 * Chase state for PlasmaBear. The bear steers toward its most hated target and jumps when the
 * target is higher. It turns around after a second against a wall. At close range it hands off to
 * PlasmaBearSmack, and when the target is well above it hands off to PlasmaBearBurst. Losing the
 * target returns it to PlasmaBearWander.
 */
using Lidgren.Network;
using Jurassic.Library;

public class PlasmaBearAttack : FState<BaseCreature>
{
	private const float MAX_WALL_TIME = 1f;
	private const float PLAYER_OFFSET = 3f;

	public PlasmaBearAttack()
	{
	}

	public static PlasmaBearAttack i = new PlasmaBearAttack();

	//***************************************DOENTER*******************************************//

	public void doEnter(FSM<BaseCreature> fsm, PlasmaBear entity)
	{
		// Restarting the cooldown here puts at least two seconds between bursts, since Burst
		// always returns to this state.
		entity.blastCoolDown.reset();
		entity.scriptedEntity.maxVel = new UnityEngine.Vector2(12.0f, 20f);
		// Keeps the current direction but switches to the chase speed.
		entity.scriptedEntity.accel.x = entity.CHASE_SPEED * UnityEngine.Mathf.Sign(entity.scriptedEntity.accel.x);
		entity.wallGrindTime = 0f;
		entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2.0));
	}

	//***************************************DOENTER*******************************************//

	
	//***************************************COLLIDETERRAIN*******************************************//
	public void collideTerrain(FSM<BaseCreature> fsm, PlasmaBear entity, TraceResult trace)
	{
		// Hitting a wall while standing makes the bear jump; negative y velocity is upward.
		if (trace.collision.x && entity.scriptedEntity.standing)
		{
			entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);

		}
		entity.lastTrace = trace;
	}
	//***************************************COLLIDETERRAIN*******************************************//

	//***************************************DOEXECUTE*******************************************//

	public void doExecute(FSM<BaseCreature> fsm, PlasmaBear entity)
	{
		// ChangeState does not return from this method, so the checks below still run in the same
		// update.
		if (entity.closeEnough(entity.scriptedEntity, entity.MostHated as Entity, 4f) && entity.scriptedEntity.standing)
		{
			fsm.ChangeState(PlasmaBearSmack.i);
		}
		if (entity.closeEnough(entity.scriptedEntity, entity.MostHated as Entity, 20f))
		{
			// Fires when the target is more than 5 units higher (smaller y) and within 20 units.
			if (entity.MostHated.GetPosition().y - entity.scriptedEntity.pos.y < -5 && entity.scriptedEntity.standing && entity.blastCoolDown.expired())
			{
				fsm.ChangeState(PlasmaBearBurst.i);
			}

		}
		if (entity.lastTrace.collision.x)
		{

			entity.wallGrindTime += gc.system.tick;
			// After a full second of grinding, the bear reverses direction.
			if (entity.wallGrindTime >= 1f)
			{
				entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;
				entity.wallGrindTime = 0f;
			}
		}
		else
		{
			entity.wallGrindTime = 0f;
			if (entity.MostHated != null)
			{
				if (entity.scriptedEntity.standing)
				{
					entity.scriptedEntity.accel.x = entity.CHASE_SPEED * UnityEngine.Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);
				}
				if (entity.scriptedEntity.standing)
				{
					// Example: target at y 10 and bear at y 15 gives 10 < 12, so once the timer
					// runs out there is a 70% chance to jump. The timer is rearmed to 0–2 seconds
					// either way.
					if (entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - 3f && entity.jumpTimer.expired())
					{
						if (BaseCreature.rand.NextDouble() > 0.3)
						{
							entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);
						}
						entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2.0));
					}
				}
			}
		}
	}
	//***************************************DOEXECUTE*******************************************//

	public void OnHateChange(FSM<BaseCreature> fsm, PlasmaBear entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget == null)
		{
			fsm.ChangeState(PlasmaBearWander.i);
		}
	}

	//*****************************************THEJUMPPOWER**********************************************//
	public float TheJumpPower(float powerVariance, PlasmaBear entity)
	{
		// The result is the creature's base jumpPower plus a random 0 to 20.
		float theJumpPower = entity.CreatureData.jumpPower + (float)(BaseCreature.rand.NextDouble() * 20.0);
		return theJumpPower;
	}
	//*****************************************THEJUMPPOWER**********************************************//
}
