/*
 * A floating creature that fires sideways volleys. On non-clients, init starts its state machine
 * in ArtillaBearWonder, with ArtillaBearGlobalFireSolution as the global state. FireingSolution
 * casts a ray along the facing direction and adds hate to the first faction-1 entity it meets.
 * Fire chooses the projectile from ShotTracker: cluster bombs first, then a main shot aimed at
 * mostHated. Each projectile that is fired gets a blast cloud on the creature and the homing
 * handler OnProjectileEvent.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

[Factory("Creatures", "ArtillaBear")]
public class ArtillaBear : BaseCreature
{
    /// <summary>
    /// Stops a repeated frame-5 callback from firing twice during one Attack play. It is cleared at
    /// frame 9.
    /// </summary>
    public bool FireLock;

    /// <summary>
    /// Restarted when a volley ends.
    /// </summary>
    public Timer AttackCoolDown = new Timer(3.0);

    /// <summary>
    /// Sets the gap between Attack animation plays, 1.2 s, which ArtillaBearAttack checks.
    /// </summary>
    public Timer FireRate = new Timer(1.2000000476837158);

    /// <summary>
    /// Counts the shots in the current volley. The attack state resets it to 0 once it reaches 3.
    /// </summary>
    public int ShotTracker;

    public float beamRange = 30f;

    private AnimationEffect boomEffect;

    /// <summary>
    /// A buffer reused by each ray cast; the loop stops at the first null slot.
    /// </summary>
    private Entity[] entitiesInRange = new Entity[32];

    public Timer moveLoopDelay = new Timer(1.0);

    private ProjectileData projectileData;

    private ProjectileData projectileData2;

    public override void BaseCreature_OnInit()
    {
        this.scriptedEntity.useNaviator = true;
        this.targetEntityTypeID = 2;
        this.scriptedEntity.mask = CollisionType.B;
        this.scriptedEntity.checkAgaints = CollisionType.Both;
        this.scriptedEntity.bounciness = 0.5f;
        this.scriptedEntity.minBouceVelocity = 0.05f;
        this.scriptedEntity.nav.mass = 5f;
        this.scriptedEntity.nav.maxSpeed = 5f;
        this.scriptedEntity.ignoreGravity = true;
        this.SetAnimation("idle");
        // Only non-clients set up the state machine.
        if (!gc.net.IsClient)
        {
            this.FSM.ChangeState(ArtillaBearWonder.i);
            this.FSM.SetGlobalState(ArtillaBearGlobalFireSolution.i);
        }
        base.BaseCreature_OnInit();
    }

    public override void BaseCreature_Update()
    {
        if (this.moveLoopDelay.expired())
        {
            this.moveLoopDelay.reset();
            // After the first second, the timer is reset and paused so the move loop sound is
            // started once and not on every expiry.
            this.moveLoopDelay.pause();
            this.PlayLoop("ArtillaBearMoveLoop");
        }
        if (this.boomEffect != null)
        {
            this.boomEffect.flipX = this.scriptedEntity.currentAnim.flipX;
            // The cloud sits at x = -1 when facing -x and at x = 3 when facing +x, following the
            // sprite's flip every update.
            this.boomEffect.pos.x = ((!this.boomEffect.flipX) ? (-1f) : 3f);
        }
    }

    public override void BaseCreature_OnFireProjectile(nProjectile projectile)
    {
        this.boomEffect = new AnimationEffect(0.3f, 0.05f, "Creatures/ArtillaBear/ArtillaBearCloudBlast", 160, 128, 0.066f, new int[]
		{
			0,
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8
		}, false);
        this.boomEffect.flipX = this.scriptedEntity.currentAnim.flipX;
        this.scriptedEntity.effects.addEffect(EffectDepth.Last, this.boomEffect);
        projectile.onProjectileEvent += this.OnProjectileEvent;
        base.BaseCreature_OnFireProjectile(projectile);
    }

    public void Fire()
    {
        Vector2 position = Vector2.zero;
        Vector2 muzzleForward = Vector2.zero;
        ProjectileData projectileType;
        // Shots 0 and 1 of a volley are cluster bombs, and shot 2 onward is the main shot.
        if (this.ShotTracker >= 2)
        {
            projectileType = EGame.i.getDatabase().getTangible<ProjectileData>("ArkProjectiles/ArtillaBearMain");
        }
        else
        {
            projectileType = EGame.i.getDatabase().getTangible<ProjectileData>("ArkProjectiles/ArtillaBearClusterBomb");
        }
        // Facing -x spawns the shot at pos.x - 0.5; facing +x spawns it at pos.x + 2.5.
        if (!this.scriptedEntity.currentAnim.flipX)
        {
            muzzleForward = new Vector2(-1f, 0f);
            position = this.scriptedEntity.pos;
            position.x -= 0.5f;
        }
        else
        {
            muzzleForward = new Vector2(1f, 0f);
            position = this.scriptedEntity.pos;
            position.x += 2.5f;
        }
        ProjectileConfig projectileConfig = new ProjectileConfig
        {
            position = position,
            muzzleForward = muzzleForward,
            fireSpeed = 40f,
            maxLifeTime = 3f,
            brightness = 0.78f,
            lightRadius = 3f,
            AoEDamage = Mathf.RoundToInt((float)(this.CreatureData.attackDamage / 2)),
            damageRange = 10
        };
        if (this.ShotTracker >= 2)
        {
            // Without a mostHated target, no main shot is fired, but ShotTracker still advances.
            if (this.mostHated != null)
            {
                projectileConfig.maxLifeTime = 3.5f;
                projectileConfig.target = (Entity)this.mostHated;
                projectileConfig.tileDamage = Mathf.RoundToInt((float)(this.CreatureData.attackDamage / 3));
                base.FireProjectile(projectileType, projectileConfig);
            }
        }
        else
        {
            base.FireProjectile(projectileType, projectileConfig);
        }
        this.ShotTracker++;
    }

    public bool FireingSolution()
    {
        Vector2 vector = Vector2.zero;
        Vector2 vector2 = this.scriptedEntity.pos;
        if (this.scriptedEntity.currentAnim.flipX)
        {
            vector = new Vector2(1f, 0f) * this.beamRange;
        }
        else
        {
            vector = new Vector2(-1f, 0f) * this.beamRange;
        }
        // The ray starts at +0.5 in x and +1.2 in y and runs beamRange, 30 units, along the facing
        // direction.
        vector2.x = this.scriptedEntity.pos.x + 0.5f;
        this.scriptedEntity.currentWorld.raycastEntities(vector2.x, this.scriptedEntity.pos.y + 1.2f, vector.x, vector.y, this.scriptedEntity, ref this.entitiesInRange);
        HelperShortCuts.EasyRayDebugX(vector2.x, this.scriptedEntity.pos.y + 1.2f, vector, Color.blue);
        for (int i = 0; i < this.entitiesInRange.Length; i++)
        {
            Entity entity = this.entitiesInRange[i];
            if (entity == null)
            {
                break;
            }
            // Only the first faction-1 entity in the hit list counts. It gets 0.3 hate and the
            // method reports a firing solution.
            if (entity.factionID == 1)
            {
                IAggroTarget entity2 = (IAggroTarget)entity;
                this.AddHate(entity2, 0.3f);
                return true;
            }
        }
        return false;
    }

    public bool OnProjectileEvent(nProjectile projectile, ProjectileEvent evt)
    {
        if (evt == ProjectileEvent.update && projectile.customEntity != null)
        {
            // Homing steers the velocity toward 10 units per second at the target. The Lerp factor
            // is 2 × the seconds since the last update, so 0.05 s gives 0.1. Vector2.Lerp clamps
            // the factor to 1, and customDouble stores this update's time.
            Vector2 a = (projectile.customEntity.pos - projectile.pos).normalized * 10f;
            projectile.vel = Vector2.Lerp(projectile.vel, a, (float)(gc.system.Time - projectile.customDouble) * 2f);
            projectile.customDouble = gc.system.Time;
        }
        return true;
    }
}
