/*
 * Gravity-free creature steered by its navigator through the WalgoWander and WalgoAttack states.
 * Its own update starts the WalgoMove loop once and, on each effectPulse expiry, applies an area
 * effect to nearby players in faction 1. Fire launches one horizontal projectile in the facing
 * direction. WalgoAttack calls Fire and uses the public timers and shotsFired to pace volleys.
 */
using UnityEngine;

[Factory("Creatures", "Walgo")]
public class Walgo : BaseCreature {
    #region Locals
    private AnimationEffect boomEffect;
    #endregion

    //Fire
    private ProjectileData projectileData;
    /// <summary>
    /// Counts the shots in the current volley; WalgoAttack increments and resets it.
    /// </summary>
    public int shotsFired = 0;

	public Timer fireTimer = new Timer(3f);
		
    public Timer MovementShake = new Timer(1.5f);
    public Timer fireRate = new Timer(0.350f);
    public Timer effectPulse = new Timer(5.0f);
		
    /// <summary>
    /// Effect name passed to ApplyEffect on each pulse.
    /// </summary>
    public string aoeEffect = "EMP";
    public Timer moveLoopDelay= new Timer(1.0f);
    #region NetworkReadWrite

    #endregion
    #region Init
    public Walgo() {
		}

    override public void BaseCreature_OnInit() {
      scriptedEntity.useNaviator = true;
      targetFactionID = 1;
      // Projectile data is looked up once here and reused by every Fire call.
      projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("Act4WalgoProjectile");
			
      //setup movement
      scriptedEntity.mask = CollisionType.B;
      scriptedEntity.checkAgaints = CollisionType.Both;
      scriptedEntity.bounciness = 1.2f;
      scriptedEntity.minBouceVelocity = 0.1f;

      scriptedEntity.ignoreGravity = true;
      scriptedEntity.nav.mass = 5;
      scriptedEntity.nav.maxSpeed = 2.0f;

      if (!gc.net.IsClient) {
        FSM.ChangeState(WalgoWander.i);
      }
    }
		#endregion

		override public void BaseCreature_Update() {
				// The first expiry starts the movement sound loop. The timer is then reset and
				// paused, so it does not restart the loop on later ticks while it stays paused.
				if (moveLoopDelay.expired ()) {
						moveLoopDelay.reset ();
						moveLoopDelay.pause ();
						PlayLoop ("WalgoMove");
				}
				if (effectPulse.expired ()) {
						ApplyAoEEffect ();
						effectPulse.reset ();
				}
		}

    override public void BaseCreature_OnHateChange(IAggroTarget oldTarget, IAggroTarget newTarget)
    {
          if (newTarget != null)
	        {
						PlaySound("WalgoHello", true);
	        }
    }

		public void ApplyAoEEffect()
		{
				Walgo walgo = this;
				AggroTarget[] aggroTargets = walgo.GetAggroTargets();
				foreach (AggroTarget aggroTarget in aggroTargets)
				{
						if (aggroTarget.target != null)
						{
								// A target qualifies only when it is within half of aggroRange, is
								// in faction 1 and is backed by an EoS entity. With aggroRange 20,
								// that means under 10 units away.
								if (Vector2.Distance(aggroTarget.target.GetPosition(), this.scriptedEntity.GetPosition()) < CreatureData.aggroRange / 2 && aggroTarget.target.GetFactionID() == 1 && aggroTarget.target.GetEoSEntity() != null)
								{
										EoSEntity et = (EoSEntity)aggroTarget.target;
										// Only players receive the effect; other faction-1
										// entities in range are skipped.
										if (et.entityTypeID == EntityType.Player)
										{
												et.ApplyEffect(aoeEffect, this.scriptedEntity);
										}
								}
						}
				}
		}
		public void Fire()
		{
				PlaySound("WalgoFire", true);

				Vector2 releaseDir = Vector2.zero;
				// flipX true means facing right: the shot goes +x and spawns 1 to the right.
				// Otherwise it goes -x and spawns 0.5 to the left. Both spawn 1 above pos.
				if (scriptedEntity.currentAnim.flipX)
				{
						releaseDir = Vector2.right;
				}
				else {
				releaseDir = -Vector2.right;
				}

				Vector2 position = scriptedEntity.pos;
				position.x += scriptedEntity.currentAnim.flipX ? 1.0f : -0.5f;
				position.y += 1;

				// rand.Range(-10, 10) spreads fireSpeed around 30, between 20 and about 40.
				ProjectileConfig projectileConfig = new ProjectileConfig
				{
						position = position,
						muzzleForward = releaseDir,

						fireSpeed = 30.0f + (float)rand.Range(-10, 10),
						maxLifeTime = 3.0f,
						brightness = 0.78f,
						lightRadius = 3.0f

				};

				FireProjectile(projectileData, projectileConfig);
		}
}
