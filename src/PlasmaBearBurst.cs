/*
 * Ranged attack state for PlasmaBear. The bear stops dead and plays its burst animation. On frame
 * 6 it fires three plasma projectiles, and on frame 7 it returns to PlasmaBearAttack.
 */
using Lidgren.Network;
using Jurassic.Library;
using UnityEngine;

public class PlasmaBearBurst : FState<BaseCreature>
{
	public PlasmaBearBurst()
	{
	}

	public static PlasmaBearBurst i = new PlasmaBearBurst();

	//***************************************DOENTER*******************************************//

	public void doEnter(FSM<BaseCreature> fsm, PlasmaBear entity)
	{
		entity.scriptedEntity.maxVel = Vector2.zero;
		entity.scriptedEntity.accel = Vector2.zero;
		entity.scriptedEntity.vel = Vector2.zero;
		entity.SetAnimation("burst");
	}

	//***************************************DOENTER*******************************************//

	public void OnAnimationFrame(FSM<BaseCreature> fsm, PlasmaBear entity, string AnimationName, int frame, int loopcount)
	{
		if (AnimationName == "burst")
		{
			// attackLock keeps frame 6 from firing twice. The shots go straight up (-90) and 40
			// degrees to either side.
			if (frame == 6 && !entity.attackLock)
			{
				entity.attackLock = true;
				entity.BlastEffect();
				entity.Fire(-90f);
				entity.Fire(-50f);
				entity.Fire(-130);
			}
			if (frame == 7)
			{
				entity.attackLock = false;
				entity.SetAnimation("idle");
                fsm.ChangeState(PlasmaBearAttack.i);
			}
		}
	}
}
