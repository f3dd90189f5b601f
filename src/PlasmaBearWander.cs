/*
 * Roaming state for PlasmaBear. The bear walks at WANDER_SPEED in its current direction and often
 * hops when it runs into a wall while standing. After two seconds against a wall it may turn
 * around. Gaining any hate target switches it to PlasmaBearAttack.
 */
using Lidgren.Network;
using Jurassic.Library;
using UnityEngine;


public class PlasmaBearWander : FState<BaseCreature>
{
	private const float MAX_WALL_TIME = 2f;

	public PlasmaBearWander()
	{
	}

	public static PlasmaBearWander i = new PlasmaBearWander();
	//***************************************DOENTER*******************************************//

	public void doEnter(FSM<BaseCreature> fsm, PlasmaBear entity)
	{
		// The sign of accel.x carries the direction over from the previous state; only the size
		// changes.
		entity.scriptedEntity.accel.x = entity.WANDER_SPEED * UnityEngine.Mathf.Sign(entity.scriptedEntity.accel.x);
		entity.wallGrindTime = 0f;
	}

	//***************************************DOENTER*******************************************//
	//***************************************COLLIDETERRAIN*******************************************//

	public void collideTerrain(FSM<BaseCreature> fsm, PlasmaBear entity, TraceResult trace)
	{
		// About 80% of wall hits while standing become a jump at the base jumpPower, without the
		// random bonus the Attack state adds.
		if (trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2)
		{
			entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
		}
		entity.lastTrace = trace;
	}
	//***************************************COLLIDETERRAIN*******************************************//


	//***************************************DOEXECUTE****************************************//

	public void doExecute(FSM<BaseCreature> fsm, PlasmaBear entity)
	{
		if (entity.lastTrace.collision.x)
		{
			entity.wallGrindTime += gc.system.tick;
			// Past two seconds, the turn is a coin flip on each update. The grind time keeps
			// growing until the bear turns or leaves the wall.
			if (entity.wallGrindTime >= 2f && BaseCreature.rand.NextDouble() > 0.5)
			{
				entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -UnityEngine.Mathf.Sign(entity.scriptedEntity.accel.x);
				entity.wallGrindTime = 0f;
			}
		}
		else
		{
			entity.wallGrindTime = 0f;
		}
	}
	//***************************************DOEXECUTE****************************************//

	//***************************************ONHATE****************************************//
	public void OnHateChange(FSM<BaseCreature> fsm, PlasmaBear entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			fsm.ChangeState(PlasmaBearAttack.i);
		}
	}
	//***************************************ONHATE****************************************//
}
