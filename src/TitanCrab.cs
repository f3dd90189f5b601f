/*
 * Boss crab that walks and fires two lasers from its eye. Its behaviour runs in a state machine
 * that switches between TitanCrabWander and TitanCrabBeam, and that machine is started only on
 * non-client instances. While the beam state is active, draw works out both beam directions from
 * the current pattern and beamTimer's progress, trims them where terrain blocks them and places
 * the laser visuals. BeamDamage then raycasts along those stored directions, and both lasers are
 * removed when the crab is killed.
 */
using System;
using UnityEngine;

[Factory("Creatures", "TitanCrab")]
public class TitanCrab : BaseCreature
{
	/// <summary>
	/// Selects one of CalculateBeams0 to CalculateBeams4; TitanCrabBeam cycles it from 0 to 4, and
	/// draw resets any other value to 0.
	/// </summary>
	public int beamPattern = 0;

	public Timer beamTimer = new Timer(2.5);
	public Timer beamDamageTimer = new Timer(0.1);

	Laser laser1;
	Laser laser2;

	Vector2 eyePos = Vector2.zero;
	public float beamLength = 40;
	/// <summary>
	/// Beam vectors from eyePos, rewritten by draw every frame; after clipping they are also what
	/// BeamDamage hits along, so damage follows the last drawn beams.
	/// </summary>
	Vector2 laserDir1 = Vector2.zero;
	Vector2 laserDir2 = Vector2.zero;

	public float lastX = 0.0f;

	public TitanCrab() : base()
	{
	}

	public override void BaseCreature_OnInit()
	{
		this.targetFactionID = 1;
		beamTimer.set(rand.Range(1.0f, 3.0f));
		scriptedEntity.nearEntityRange = 0.01f;
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.gravityFactor = 1f;
		scriptedEntity.maxVel = new Vector2(8, 20);
		SetAnimation("Crab");

		this.UpdateDirection(rand.NextDouble() > 0.5 ? 1 : -1);
		this.faceMostHated = false;


		this.laser1 = this.scriptedEntity.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("TitanCrabLaser"));
		this.laser2 = this.scriptedEntity.EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>("TitanCrabLaser"));


		if (!gc.net.IsClient)
		{
			FSM.ChangeState(TitanCrabWander.i);
		}

		// Overrides the maxVel set above; accel.x starts positive and the states flip its sign to
		// turn the crab.
		scriptedEntity.maxVel = new Vector2(5, 40);
		scriptedEntity.accel.x = 5;

	}

	public override void BaseCreature_OnStandingStateChange(bool newStandingState)
	{
		if (newStandingState)
		{
			this.PlaySound("WolfLand", true);
		}
	}

	public override void BaseCreature_onKill()
	{
		if (this.laser1 != null)
		{
			Laser.Remove(this.laser1);
		}
		if (this.laser2 != null)
		{
			Laser.Remove(this.laser2);
		}

	}

	public void BeamDamage()
	{
		Entity[] scanResults1 = new Entity[25];
		scriptedEntity.currentWorld.raycastEntities(eyePos.x, eyePos.y, laserDir1.x, laserDir1.y, null, ref scanResults1);
		// Results are read until the first null entry; a player crossed by both beams is damaged
		// twice per call.
		for (int i = 0; i < scanResults1.Length; i++)
		{
			if (scanResults1[i] == null)
			{
				break;
			}
			if (scanResults1[i].entityTypeID == EntityType.Player)
			{
				((PlayerEntity)scanResults1[i]).receiveDamage(DamageType.Kinetic, 50, this.scriptedEntity, DamageInfo.None, true);
			}
		}

		scriptedEntity.currentWorld.raycastEntities(eyePos.x, eyePos.y, laserDir2.x, laserDir2.y, null, ref scanResults1);
		for (int i = 0; i < scanResults1.Length; i++)
		{
			if (scanResults1[i] == null)
			{
				break;
			}
			if (scanResults1[i].entityTypeID == EntityType.Player)
			{
				((PlayerEntity)scanResults1[i]).receiveDamage(DamageType.Kinetic, 50, this.scriptedEntity, DamageInfo.None, true);
			}
		}


	}

	private void CalculateBeams0()
	{
		laserDir1 = new Vector2(this.beamLength, 0);
		laserDir2 = new Vector2(-this.beamLength, 0);

		// beamTimer.ratio() works out to (time - start) / target, so it runs from 0 to 1 over one
		// pattern; with beamLength 40, beam 1 turns from (40, 0) through (0, 40) at ratio 0.5 to
		// (-40, 0) at 1, and beam 2 always points the opposite way.
		laserDir1 = Quaternion.Euler(0, 0, 180 * beamTimer.ratio()) * laserDir1;
		laserDir2 = Quaternion.Euler(0, 0, 180 * beamTimer.ratio()) * laserDir2;
	}

	private void CalculateBeams1()
	{
		laserDir1 = new Vector2(beamLength, 0);
		laserDir2 = new Vector2(-beamLength, 0);

		laserDir1 = Quaternion.Euler(0, 0, 180 - 180 * beamTimer.ratio()) * laserDir1;
		laserDir2 = Quaternion.Euler(0, 0, 180 - 180 * beamTimer.ratio()) * laserDir2;
	}

	private void CalculateBeams2()
	{
		laserDir1 = new Vector2(-beamLength, 0);
		laserDir2 = new Vector2(-beamLength, 0);
		if (this.MostHated != null)
		{
			if (this.MostHated.GetPosition().x > scriptedEntity.pos.x)
			{
				laserDir1.x *= -1;
				laserDir2.x *= -1;
			}
		}
		// Both beams start along the line toward the target (to the left when there is none) and
		// fan apart by up to 90 degrees each, in opposite directions.
		laserDir1 = Quaternion.Euler(0, 0, 90 * beamTimer.ratio()) * laserDir1;
		laserDir2 = Quaternion.Euler(0, 0, -90 * beamTimer.ratio()) * laserDir2;
	}

	private void CalculateBeams3()
	{
		laserDir1 = new Vector2(-beamLength, 0);
		laserDir2 = new Vector2(-beamLength, 0);
		if (this.MostHated != null)
		{
			if (this.MostHated.GetPosition().x > scriptedEntity.pos.x)
			{
				laserDir1.x *= -1;
				laserDir2.x *= -1;
			}
		}
		// Reverse of pattern 2: the beams start perpendicular to the horizontal, one on each side,
		// and close back onto it toward the target.
		laserDir1 = Quaternion.Euler(0, 0, 90 - 90 * beamTimer.ratio()) * laserDir1;
		laserDir2 = Quaternion.Euler(0, 0, -90 + 90 * beamTimer.ratio()) * laserDir2;
	}

	private void CalculateBeams4()
	{
		laserDir1 = new Vector2(this.beamLength, 0);
		laserDir2 = new Vector2(-this.beamLength, 0);

		laserDir1 = Quaternion.Euler(0, 0, 360 * beamTimer.ratio()) * laserDir1;
		laserDir2 = Quaternion.Euler(0, 0, 360 * beamTimer.ratio()) * laserDir2;
		// Flattens the full turn into an ellipse: with beamLength 40, beam 1 at ratio 0.25 is (0,
		// 40) before this line and (0, 4) after it.
		laserDir1.y *= 0.1f;
		laserDir2.y *= 0.1f;
	}

	public override void draw()
	{
		base.draw();

		if (scriptedEntity.currentAnim.flipX)
		{
			eyePos = scriptedEntity.pos + scriptedEntity.size / 2 + new Vector2(.3125f, -0.3125f);
		}
		else
		{
			eyePos = scriptedEntity.pos + scriptedEntity.size / 2 + new Vector2(-.375f, -0.3125f);
		}
		if (laser1 == null || laser2 == null)
		{
			return;
		}
		if (this.FSM.CurrentState == TitanCrabBeam.i)
		{
			switch (beamPattern)
			{
				case 0:
					this.CalculateBeams0();
					break;
				case 1:
					this.CalculateBeams1();
					break;
				case 2:
					this.CalculateBeams2();
					break;
				case 3:
					this.CalculateBeams3();
					break;
				case 4:
					this.CalculateBeams4();

					break;
				default:
					// An unknown pattern is reset, and in this frame the lasers are left as they
					// were.
					beamPattern = 0;
					return;
			}

			Point hitPos;
			float distance;
			if (scriptedEntity.EOSWorld.collisionMap.raycastTest(eyePos.x, eyePos.y, laserDir1.x, laserDir1.y, true, scriptedEntity.EOSWorld.IsLaserWeaponBlocked, out distance, out hitPos))
			{
				// A hit keeps the direction but shortens the beam to the hit distance.
				laserDir1 = laserDir1.normalized * distance;
			}
			if (scriptedEntity.EOSWorld.collisionMap.raycastTest(eyePos.x, eyePos.y, laserDir2.x, laserDir2.y, true, scriptedEntity.EOSWorld.IsLaserWeaponBlocked, out distance, out hitPos))
			{
				laserDir2 = laserDir2.normalized * distance;
			}
			this.laser1.SetPosition(eyePos.x, eyePos.y, eyePos.x + laserDir1.x, eyePos.y + laserDir1.y);
			this.laser2.SetPosition(eyePos.x, eyePos.y, eyePos.x + laserDir2.x, eyePos.y + laserDir2.y);
			this.laser1.SetVisible(true);
			this.laser2.SetVisible(true);
		}
		else
		{
			this.laser1.SetVisible(false);
			this.laser2.SetVisible(false);
		}
	}

}
