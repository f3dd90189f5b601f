/*
 * Defines a flying drone creature that targets faction 1 and shoots slowly homing projectiles.
 * Init sets up weightless, bouncy navigation and gives the fire cooldown a random first length of
 * 2–5. Only a non-client starts the wander state. The attack state calls Fire. Each projectile
 * fired records its target's center and a timestamp, and OnProjectileEvent uses these to bend the
 * projectile's velocity toward that point.
 */
using UnityEngine;

[Factory("Creatures", "HornetDrone")]
public class HornetDrone : BaseCreature {

	/// <summary>
	/// Interval between shots inside a firing burst.
	/// </summary>
	public Timer fireRate = new Timer((double)0.15f);

	public Timer fireCoolDown = new Timer (2f);

	/// <summary>
	/// Length of each firing burst.
	/// </summary>
	public Timer fireTime = new Timer((double)0.5f);

	/// <summary>
	/// Interval between random velocity jolts while attacking.
	/// </summary>
	public Timer MovementShake = new Timer (1.5f);

	public Timer moveLoopDelay = new Timer(1);

	private AnimationEffect boomEffect;

	private ProjectileData projectileData;

	public override void BaseCreature_OnInit () {
		scriptedEntity.useNaviator = true;

		this.targetFactionID = 1;

		this.fireCoolDown.set((double)BaseCreature.rand.Range (2f, 5f));

		projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("holopet_blue_lava_proj");

		scriptedEntity.mask = CollisionType.B;
		scriptedEntity.checkAgaints = CollisionType.Both;
		scriptedEntity.bounciness = 1.2f;
		scriptedEntity.minBouceVelocity = 0.1f;
		scriptedEntity.ignoreGravity = true;
		scriptedEntity.nav.mass = 5;

		scriptedEntity.nav.maxSpeed = 2;

		if (!gc.net.IsClient) {
			this.FSM.ChangeState (HornetDroneWander.i);
		}
	}
	
	public override void BaseCreature_Update () {
		// Once the 1 s delay expires, the timer is reset and paused and the wing loop sound
		// starts.
		if(moveLoopDelay.expired()){
			moveLoopDelay.reset();
			moveLoopDelay.pause();
			this.PlayLoop("hornetDrone_wing_beat_slow_sound");
		}

		if(boomEffect != null){
			boomEffect.flipX = scriptedEntity.currentAnim.flipX;
			boomEffect.pos.x = boomEffect.flipX ? 0.3f : 0;
		}


	}

	public override void BaseCreature_OnFireProjectile (nProjectile projectile) {
		if (projectile.customEntity != null) {
			// The stored point is the target's center at fire time. It is not updated afterward.
			projectile.customV2 = projectile.customEntity.pos + projectile.customEntity.size / 2f;
		}

		projectile.customDouble = gc.system.Time;

		projectile.onProjectileEvent += this.OnProjectileEvent;

		base.BaseCreature_OnFireProjectile (projectile);
	}

	public override void BaseCreature_onKill () {

	}

	public override void BaseCreature_recieveDamage (DamageType damageType, int amount, Entity from) {

	}

	public void Fire () {
		Vector2 pos = this.scriptedEntity.pos + this.scriptedEntity.size / 2f;

		Quaternion rot;

		if(scriptedEntity.currentAnim.flipX){
			rot = Quaternion.Euler(0, 0, -160);
		}else{
			rot = Quaternion.Euler(0, 0, 160);
		}

		// The base direction is (-1,0) unflipped, and a 160-degree rotation turns it to about
		// (0.94,-0.34), 20 degrees below horizontal to the right. When flipped it mirrors to the
		// left.
		Vector2 dir = new Vector2(scriptedEntity.currentAnim.flipX? 1: -1, 0);
		dir = rot * dir;
		
		ProjectileConfig config = new ProjectileConfig {
			position = pos,
			muzzleForward = dir,
			fireSpeed = 25f,
			maxLifeTime = 2f,
			brightness = 0.78f,
			damageRange = 2,
			lightRadius = 3,
			target = (Entity)this.MostHated
		};
		
		this.FireProjectile(projectileData, config);
	}

	public bool OnProjectileEvent(nProjectile projectile, ProjectileEvent evt){
		switch (evt) {
			case ProjectileEvent.collide:
				// A zero stored point means there is no homing target.
				if(projectile.customV2 != Vector2.zero){
					Vector2 targetVel = (projectile.customV2 - projectile.pos).normalized * 45;
					// Blends toward a speed-45 heading at 0.75 × the seconds since the last
					// update. For example, 0.2 s gives a factor of 0.15. Lerp clamps the factor at
					// 1.
					projectile.vel = Vector2.Lerp(projectile.vel, targetVel , (float)(gc.system.Time - projectile.customDouble) * 0.75f);
					projectile.customDouble = gc.system.Time;
				}
				break;
		}

		return true;
	}
}
