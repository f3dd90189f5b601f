/*
 * Creature that chases its most-hated target and stings it with a projectile that applies an
 * effect. Init sets the collision masks and builds a projectile configuration from the
 * tech_scordstung database entry. It also reads and randomises the chase and wander speeds and, on
 * non-clients, starts the FSM in ScordWander. The state classes read and write the public fields
 * here. Fire, called from ScordSting, spawns the projectile, and OnProjectileEvent applies
 * effectOnSting to players in the projectile's area when it is deallocated.
 */
using UnityEngine;

[Factory("Creatures", "Scord")]
public class Scord : BaseCreature
{

    public TraceResult lastTrace;
    public float wallGrindTime;
    public float speedVariation;
    public float CHASE_SPEED;
    public float WANDER_SPEED;
    public bool lastDirection, hasJumped;

    /// <summary>
    /// ScordAttack checks jumpTimer and attackPause with expired() before jumping or stinging; Fire
    /// resets attackPause.
    /// </summary>
    public Timer jumpTimer = new Timer(1.5);

    public Timer jumpSoundCoolDown = new Timer(1.2);

    public Timer attackSound = new Timer(1.5);

    public Timer attackPause = new Timer(1.5);

    /// <summary>
    /// Distance in world units at which ScordAttack switches to ScordSting.
    /// </summary>
    public float attackRange = 13;
    public string effectOnSting = "Slow";
    public Timer moveLoopDelay = new Timer(1);
    public override void BaseCreature_OnInit()

    {

        this.targetFactionID = 1;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;

        scriptedEntity.gravityFactor = 1f;

        this.scriptedEntity.maxVel = new Vector2(8, 20);

        projdata = EGame.i.getDatabase().getTangible<ProjectileData>("tech_scordstung");

        projectileConfig = new nProjectileConfiguration();

        projectileConfig.spriteSheet = projdata.sprite;
        projectileConfig.animFrames = projdata.animFrames;
        projectileConfig.damageType = DamageType.Explosive;
        projectileConfig.size = projdata.colliderSize;
        projectileConfig.knockBackStrength = 10;
        projectileConfig.impactSprite = projdata.impactFX;
        projectileConfig.impactFrameCount = projdata.impactFrames;
        projectileConfig.impactFps = 0.05f;
        projectileConfig.impactSound = projdata.impactSound;
        projectileConfig.impactSpritePixelSize = projdata.baseImpactSize;
        projectileConfig.inhertOwnerVelocity = projdata.inheritOwnerVelocity;

        // customData values win when present; otherwise the speeds fall back to 20 for chase and
        // 10 for wander, before randomisation.
        if (!scriptedEntity.data.customData.getFloat("chase_speed", out this.CHASE_SPEED, defaultValue: this.CHASE_SPEED))
        {

            CHASE_SPEED = 20;

        }

        if (!scriptedEntity.data.customData.getFloat("wander_speed", out this.WANDER_SPEED, defaultValue: this.WANDER_SPEED))
        {

            WANDER_SPEED = 10;

        }

        // Per-creature variation: a wander speed of 10 becomes 10 to 15, and a chase speed of 20
        // becomes 20 to 35.
        this.WANDER_SPEED += (float)(rand.NextDouble() * 5);

        this.CHASE_SPEED += (float)(rand.NextDouble() * 15);

        // Picks a random starting direction at wander speed.
        scriptedEntity.accel.x = (rand.NextDouble() > 0.5) ? -this.WANDER_SPEED : (this.WANDER_SPEED);

        this.SetAnimation("run");

        // Only the non-client side starts the state machine.
        if (!gc.net.IsClient)

            this.FSM.ChangeState(ScordWander.i);

    }

    private ProjectileData projdata;
    private nProjectileConfiguration projectileConfig;
    public override void BaseCreature_OnFireProjectile(nProjectile projectile)
    {
        // Subscribing to each fired projectile lets this creature react when that projectile ends.
        projectile.onProjectileEvent += OnProjectileEvent;
        base.BaseCreature_OnFireProjectile(projectile);
    }

    public bool OnProjectileEvent(nProjectile proj, ProjectileEvent evt)
    {
        if (evt == ProjectileEvent.deallocate)
        {
            // When the projectile is deallocated, every player overlapping its rectangle receives
            // effectOnSting, with this creature as the source.
            scriptedEntity.EOSWorld.getEntitiesInAreaStep(proj.pos.x, proj.pos.y, proj.size.x, proj.size.y, entity =>
            {
                if (entity.entityTypeID == EntityType.Player) //Kinda hacky, it's player
                {
                    ((PlayerEntity)entity).ApplyEffect(effectOnSting, scriptedEntity);
                }
                return true;
            });
        }
        return true;
    }
    public void forceJump(int jumpPower)
    {
        scriptedEntity.vel.y = -jumpPower;
    }
    public void Fire()
    {
        attackPause.reset();

        // Direction comes from the sprite flip: a flipped sprite fires toward positive x,
        // otherwise toward negative x.
        var muzzleForward = (scriptedEntity.currentAnim.flipX) ? Vector2.right : -Vector2.right;

        Vector2 firePos = scriptedEntity.pos;
        // The spawn point is shifted 0.9 units toward negative y, the same direction jumps use.
        firePos.y -= 0.9f;

        ProjectileConfig config = new ProjectileConfig()
        {
            position = firePos,
            muzzleForward = muzzleForward,
            fireSpeed = 40,
            maxLifeTime = 3,
            brightness = 0.78f,
            lightRadius = 3f
        };

        this.FireProjectile(projdata, config);
    }
}
