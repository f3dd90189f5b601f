/*
 * Creature that flies without gravity, bounces off collisions and faces its velocity, cycling
 * between four fixed waypoints. On the server it begins in the RoboSantaWander state, and
 * MortarBarrage launches a projectile upward at the current most hated target's side with a
 * randomized angle and speed. The public timers and waypoint fields are read and reset by the
 * state classes that drive it.
 */
using System;
using UnityEngine;

#pragma warning disable

[Factory("Creatures", "RoboSanta")]
public class RoboSanta : BaseCreature
{
	public Timer fireTimer = new Timer(2.0);

	public Timer MovementShake = new Timer(1.5);

	public Timer DropPresents = new Timer(3.0);

	public Timer MortarCoolDownTimer = new Timer(1.0);

	public Timer MortarBerageTimer = new Timer(1.0);

	public Timer MortarFireRate = new Timer(0.35);

	public Vector2 topLeft = new Vector2(124f, 82f);

	public Vector2 topRight = new Vector2(197f, 77f);

	public Vector2 topMiddle = new Vector2(159f, 87f);

	public Vector2 topMiddleLower = new Vector2(161f, 73f);

	/// <summary>
	/// Filled from the four fixed points in BaseCreature_OnInit; the wander state picks its targets
	/// from this array.
	/// </summary>
	public Vector2[] roboWayPoints = new Vector2[4];

	public Vector2 currentWayPoint = Vector2.zero;

	private AnimationEffect boomEffect;

	private ProjectileData projectileData;

	public override void BaseCreature_OnInit()
	{
		scriptedEntity.useNaviator = true;
		targetFactionID = 1;
		roboWayPoints[0] = topLeft;
		roboWayPoints[1] = topRight;
		roboWayPoints[2] = topMiddle;
		roboWayPoints[3] = topMiddleLower;
		projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("projectile:mortar");
		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.bounciness = 1.2f;
		scriptedEntity.minBouceVelocity = 0.1f;
		scriptedEntity.ignoreGravity = true;
		faceMostHated = false;
		faceVelocity = true;
		scriptedEntity.maxVel = new Vector2(5f, 5f);
		PlayLoop("nautilus:nautilus_boost_loop");
		if (!gc.net.IsClient)
		{
			FSM.ChangeState(RoboSantaWander.i);
		}
	}

	public override void BaseCreature_Update()
	{
		// Zero horizontal velocity keeps the last facing.
		if (scriptedEntity.vel.x != 0f)
		{
			scriptedEntity.currentAnim.flipX = scriptedEntity.vel.x > 0f;
		}
		if (boomEffect != null)
		{
			boomEffect.flipX = scriptedEntity.currentAnim.flipX;
			// The effect is offset 0.3 on x when flipped and sits at 0 otherwise.
			boomEffect.pos.x = ((!boomEffect.flipX) ? 0f : 0.3f);
		}
	}

	public override void BaseCreature_onKill()
	{
		PlaySound("knockback:die004", true);
	}

	public override void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from)
	{
		PlaySound("knockback:die003", true);
	}

	public void DropGifts()
	{
	}

	public void MortarBarrage()
	{
		// Nothing is fired without a most hated target.
		if (mostHated == null)
		{
			return;
		}
		Vector2 fireposition = scriptedEntity.pos + scriptedEntity.size / 2f;
		fireposition.y += 2f;
		Quaternion quaternion = Quaternion.Euler(0f, 0f, RandomExtensions.Range(rand, 70, 110));
		Vector2 vector = new Vector2(-1f, 0f);
		// Rotating (-1,0) by about 70 to 110 degrees about z gives a direction within about 20
		// degrees of (0,-1).
		vector = quaternion * vector;
		// Speed is 10, plus -2..2 from Next, plus 4 times a value in 2..8, so it ranges from about
		// 16 to 44.
		ProjectileConfig projectileConfig = new ProjectileConfig
		{
			position = fireposition,
			muzzleForward = vector.normalized,
			fireSpeed = 10f + (float)rand.Next(-2, 3) + 4f * RandomExtensions.Range(rand, 2f, 8f),
			maxLifeTime = 5f,
			brightness = 0.23f,
			lightRadius = 5f,
			AoEDamage = Mathf.RoundToInt(CreatureData.attackDamage / 2),
			damageRange = 5
		};
		FireProjectile(EGame.i.getDatabase().getTangible<ProjectileData>("projectile:rocketlauncher"), projectileConfig);
	}
}
