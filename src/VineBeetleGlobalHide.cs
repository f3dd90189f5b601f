/*
 * Global state that runs alongside the beetle's current state. Each scaredTimer period it switches
 * to VineBeetleHide when a player is near, first storing the facing in lastDirection. It also
 * flips the sprite to match horizontal velocity. Any new hate target triggers hiding the same way.
 */
using UnityEngine;

public class VineBeetleGlobalHide : FState<BaseCreature>
{
	public static VineBeetleGlobalHide i = new VineBeetleGlobalHide();
	public void doExecute(FSM<BaseCreature> fsm, VineBeetle vineBeetle)
	{
		if (fsm.CurrentState != VineBeetleHide.i)
		{
			if (vineBeetle.scaredTimer.expired())
			{
				vineBeetle.scaredTimer.reset();
				if (vineBeetle.ScaredCheck())
				{
					vineBeetle.lastDirection = vineBeetle.scriptedEntity.currentAnim.flipX;
					fsm.ChangeState(VineBeetleHide.i);
				}
			}
		}

		// Zero x velocity keeps the last facing, so a stopped beetle doesn't flip.
		if (vineBeetle.scriptedEntity.vel.x != 0f)
		{
			if (vineBeetle.scriptedEntity.vel.x > 0f)
				vineBeetle.scriptedEntity.currentAnim.flipX = true;
			else
				vineBeetle.scriptedEntity.currentAnim.flipX = false;
		}
	}
	
	public void OnHateChange(FSM<BaseCreature> fsm, VineBeetle vineBeetle, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			vineBeetle.lastDirection = vineBeetle.scriptedEntity.currentAnim.flipX;
			fsm.ChangeState(VineBeetleHide.i);
		}		
	}
}
