/*
 * Beam attack state: each time beamTimer expires it moves on to the next of five beam patterns, or
 * returns to wandering if no target remains. Between expiries it deals beam damage every
 * beamDamageTimer interval and steers the crab toward its target without walking off edges.
 */
using System;
using UnityEngine;

public class TitanCrabBeam : FState<BaseCreature>
{
	public TitanCrabBeam() : base() { }

	public static TitanCrabBeam i = new TitanCrabBeam();

	public void doEnter(FSM<BaseCreature> fsm, TitanCrab entity)
	{
		entity.beamTimer.reset();
		entity.beamDamageTimer.reset();
		entity.beamPattern = 0;
	}

	public void doExecute(FSM<BaseCreature> fsm, TitanCrab entity)
	{
		if (entity.beamTimer.expired())
		{
			if (entity.MostHated == null)
			{
				fsm.ChangeState( TitanCrabWander.i);
			}
			else
			{
				entity.beamTimer.reset();
				entity.beamPattern++;
				if (entity.beamPattern > 4)
				{
					entity.beamPattern = 0;
				}
			}

			// If the crab moved less than 0.25 units since the last expiry, it is treated as stuck
			// and given a vertical velocity of -25.
			if (System.Math.Abs(entity.scriptedEntity.pos.x - entity.lastX) < 0.25f)
			{
				entity.scriptedEntity.vel.y = -25;
			}
			entity.lastX = entity.scriptedEntity.pos.x;
			return;
		}
		else
		{
			if (entity.beamDamageTimer.expired())
			{
				entity.beamDamageTimer.reset();
				entity.BeamDamage();
			}

		}
		Vector2 checkPos = entity.scriptedEntity.pos + entity.scriptedEntity.size / 2f;
		if (entity.MostHated != null)
		{
			if (entity.MostHated.GetPosition().x > entity.scriptedEntity.pos.x)
			{
				if (entity.scriptedEntity.accel.x < 0)
				{
					entity.scriptedEntity.accel.x *= -1;
				}
			}
			else
			{
				if (entity.scriptedEntity.accel.x > 0)
				{
					entity.scriptedEntity.accel.x *= -1;
				}
			}
		}

		if (entity.scriptedEntity.accel.x > 0)
		{
			checkPos.x += 8;
		}
		else
		{
			checkPos.x -= 8;
		}
		checkPos.y += 5;
		// Probes 8 units ahead and 5 units vertically; an empty tile there reverses the walk even
		// when the walk points at the target.
		if (entity.scriptedEntity.EOSWorld.GetForeground((int)checkPos.x, (int)checkPos.y) == TerrainType.Empty)
		{
			entity.scriptedEntity.accel.x *= -1f;

		}
	}


}
