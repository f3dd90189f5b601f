/*
 * Idle state: the crab paces back and forth, reversing whenever the tile 3 units ahead and 5 units
 * vertically is empty, and it switches to TitanCrabBeam as soon as it gains a non-null hate
 * target.
 */
using UnityEngine;

public class TitanCrabWander : FState<BaseCreature>
{
	public TitanCrabWander() : base() { }

	public static TitanCrabWander i = new TitanCrabWander();

	public void doEnter(FSM<BaseCreature> fsm, TitanCrab entity)
	{

	}

	public void doExecute(FSM<BaseCreature> fsm, TitanCrab entity)
	{
		Vector2 checkPos = entity.scriptedEntity.pos + entity.scriptedEntity.size / 2f;
		if (entity.scriptedEntity.accel.x > 0)
		{
			checkPos.x += 3;
		}
		else
		{
			checkPos.x -= 3;
		}
		checkPos.y += 5;
		if (entity.scriptedEntity.EOSWorld.GetForeground((int)checkPos.x, (int)checkPos.y) == TerrainType.Empty)
		{
			entity.scriptedEntity.accel.x *= -1f;

		}
	}

	public void OnHateChange(FSM<BaseCreature> fsm, TitanCrab entity, IAggroTarget oldTarget, IAggroTarget newTarget)
	{
		if (newTarget != null)
		{
			fsm.ChangeState(TitanCrabBeam.i);

		}
	}
}
