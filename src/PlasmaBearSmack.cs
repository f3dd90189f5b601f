/*
 * Melee state for PlasmaBear. The bear stops and plays npd (about 80%) or burst (about 20%). The
 * matching frame only sets myAttackState, and PlasmaBear.BaseCreature_Update deals the damage:
 * single for npd, double for burst.
 */
using Lidgren.Network;
using Jurassic.Library;


public class PlasmaBearSmack : FState<BaseCreature>
{
	public PlasmaBearSmack()
	{
	}

	public static PlasmaBearSmack i = new PlasmaBearSmack();

	//***************************************DOENTER*******************************************//

	public void doEnter(FSM<BaseCreature> fsm, PlasmaBear entity)
	{
		entity.scriptedEntity.maxVel = UnityEngine.Vector2.zero;
		entity.scriptedEntity.accel = UnityEngine.Vector2.zero;
		entity.scriptedEntity.vel = UnityEngine.Vector2.zero;
		// NextDouble above 0.2 happens about 80% of the time.
		if (BaseCreature.rand.NextDouble() > 0.2)
		{
			entity.SetAnimation("npd");
		}
		else
		{
			entity.SetAnimation("burst");
		}
	}

	//***************************************DOENTER*******************************************//

	public void OnAnimationFrame(FSM<BaseCreature> fsm, PlasmaBear entity, string AnimationName, int frame, int loopcount)
	{
		if (AnimationName == "npd")
		{
			if (frame == 6 && !entity.attackLock)
			{
				entity.attackLock = true;
				entity.myAttackState = PolarBearStateMsg.ATTACKING;
				
			}

			// The lock is not cleared here; doDamage clears it when the hit resolves.
			if (frame == 8)
			{
				entity.SetAnimation("idle");
				fsm.ChangeState(PlasmaBearAttack.i);
			}
		}

		if (AnimationName == "burst")
		{
			if (frame == 5 && !entity.attackLock)
			{
				entity.attackLock = true;
				entity.myAttackState = PolarBearStateMsg.DOUBLEDMG;
			}

			if (frame == 7)
			{
				entity.SetAnimation("idle");
				fsm.ChangeState(PlasmaBearAttack.i);
				
			}
		}
	}
}
