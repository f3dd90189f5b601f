/*
 * Creature that falls under gravity and, when Fire is called, launches one projectile from its
 * centre in a random direction between 240 and 320 degrees. Only the server starts its FSM, in
 * VentSettle. The update, check and death hooks are empty.
 */
using UnityEngine;

[Factory("Creatures", "VolcanicVent")]
public class VolcanicVent : BaseCreature {
    #region Locals
		public TraceResult lastTrace;
		public bool lastDirection;
		public bool hasLanded;
    public Timer attackSound = new Timer(1.5f);
    public Timer fireTimer = new Timer(1);
    #endregion

    #region NetworkReadWrite

    #endregion
    #region Init
    public VolcanicVent() {
		}

    override public void BaseCreature_OnInit() {
      targetFactionID = 1;
      //setup movement
      scriptedEntity.mask = CollisionType.B;
      scriptedEntity.checkAgaints = CollisionType.Both;

      scriptedEntity.gravityFactor = 1;
      scriptedEntity.maxVel = new Vector2(0, 20);

      scriptedEntity.setAnimation("Bomb");
      if (!gc.net.IsClient) {
        FSM.ChangeState(VentSettle.i);
      }
    }

    public override void BaseCreature_OnCheck(Entity other)
    {

    }

		override public void BaseCreature_Update() {
    }

    override public void BaseCreature_OnMurdered(Entity murderer) {
    }
		#endregion

    public void Fire()
    {
			Vector2 position = Vector2.zero;
			Vector2 fireDir = Vector2.zero;

			float angleMin = 240;
			float angleMax = 320;

			Vector2 angle = Vector2.zero;
			float radians = 0.0f;

			ProjectileData DroneProjectile = EGame.i.getDatabase().getTangible<ProjectileData>("Act5VolcanicVentProjectile");
			// The angle is a whole number of degrees from rand.Range over 240..320, and every such
			// angle has a negative sine. For example, 270 gives direction (0, -1) and 240 gives
			// about (-0.5, -0.87).
			radians = Mathf.Deg2Rad * rand.Range((int)angleMin, (int)angleMax);
			angle = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));

			fireDir = angle.normalized;
			// The spawn point is the entity's centre (pos plus half size), lowered by 0.5 on y.
			position = scriptedEntity.pos + (scriptedEntity.size / 2);
			position.y -= 0.5f;

         // Speed is random in 20..40 and the projectile lives 3. Its area damage is half the
         // creature's attackDamage, rounded, with range 6.
         ProjectileConfig config = new ProjectileConfig
        {
          position = position,
					muzzleForward = fireDir,
					fireSpeed = rand.Range(20.0f, 40.0f),
					maxLifeTime = 3.0f,
					brightness = 0.78f,
					lightRadius = 5.0f,
					AoEDamage = Mathf.RoundToInt(CreatureData.attackDamage / 2),
					damageRange = 6,
        };

			PlaySound("VineRadarFire", true);
      FireProjectile(DroneProjectile, config);
    }
}
