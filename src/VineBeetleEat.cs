/*
 * Eating state for the beetle. With gravity off, it moves toward the middle of the formation in
 * currentlyEating and stops within 1.1 units. Once sleepCheck expires (30 on entry), it deals 1000
 * damage at the formation's first area tile, restores gravity and returns to wandering. A cleared
 * target also sends it back to wandering with gravity restored.
 */
using UnityEngine;

public class VineBeetleEat : FState<BaseCreature>
{
	const float MAX_WALL_TIME = 2.0f;
	public static VineBeetleEat i = new VineBeetleEat();
	public void doEnter(FSM<BaseCreature> fsm, VineBeetle vinebeetle)
	{
		vinebeetle.SetAnimation("Idle");
		vinebeetle.scriptedEntity.ignoreGravity = true;
		// Velocity is set to the full offset to the target, not a unit direction, so speed scales
		// with distance.
		vinebeetle.scriptedEntity.vel = vinebeetle.currentlyEating.placeable.Middle - vinebeetle.scriptedEntity.pos;
		vinebeetle.sleepCheck.set(30);

	}

	public void doExecute(FSM<BaseCreature> fsm, VineBeetle vinebeetle)
	{
		if (vinebeetle.currentlyEating == null)
		{
			vinebeetle.scriptedEntity.ignoreGravity = false;
			vinebeetle.currentlyEating = null;
			fsm.ChangeState(VineBeetleWander.i);
			return;
		}
		
		Vector2 facing = vinebeetle.currentlyEating.placeable.Middle;

		if(Vector2.Distance(vinebeetle.scriptedEntity.pos, facing) > 1.1f)
		{
			vinebeetle.scriptedEntity.vel = facing - vinebeetle.scriptedEntity.pos;

			// Once within 0.1 horizontally, x velocity is zeroed and the beetle closes in
			// vertically only.
			if(Mathf.Abs(facing.x - vinebeetle.scriptedEntity.pos.x) < .1f)
			{
				vinebeetle.scriptedEntity.vel.x = 0;
			}
		} else 
		{
			vinebeetle.scriptedEntity.accel = Vector2.zero;
			vinebeetle.scriptedEntity.vel = Vector2.zero;
		}		

		if (vinebeetle.sleepCheck.expired())
		{
			vinebeetle.scriptedEntity.EOSWorld.formationManager.DamageFormation(vinebeetle.currentlyEating.placeable.area[0].x, vinebeetle.currentlyEating.placeable.area[0].y, vinebeetle.scriptedEntity.EOSWorld, 1000, 0, null);

			// sleepCheck is reset to 10 as the beetle leaves for the wander state.
			vinebeetle.sleepCheck.set(10);
			vinebeetle.scriptedEntity.ignoreGravity = false;
			vinebeetle.currentlyEating = null;
			fsm.ChangeState(VineBeetleWander.i);
		}
	}
}
