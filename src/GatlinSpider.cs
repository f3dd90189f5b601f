/*
 * A ground creature that crawls toward the player faction, jumps, bites on contact and fires a
 * projectile. Initialisation reads its crawl and wander speeds from entity custom data, adds a
 * random spread to each, and picks a random starting direction. Only non-client instances start
 * the state machine. The per-update code keeps a looping crawl sound in step with whether the
 * creature is on the ground. Fire launches the "stung" projectile data in the direction the
 * current animation faces, and the attack and sting states call it.
 */
using UnityEngine;
				
[Factory("Creatures", "GatlinSpider")]

public class GatlinSpider : BaseCreature
{
    /// <summary>
    /// Last terrain trace, stored by the states' collideTerrain and read on the next doExecute to
    /// detect a wall.
    /// </summary>
    public TraceResult lastTrace;
    public Timer jumpTimer = new Timer(1.5f);
    public Timer jumpSoundCoolDown = new Timer(1.2);
    public Timer attackSound = new Timer(1.5f);
    public Timer attackPause = new Timer(1.5f);
    public float attackRange = 8;
    /// <summary>
    /// Seconds spent pushing into a wall; the states reset it to 0 when there is no horizontal
    /// collision.
    /// </summary>
    public float wallGrindTime;
    public float speedVariation;
    public float CHASE_SPEED;
    public float WANDER_SPEED;
    public bool lastDirection = false;
    public bool hasJumped = false;

    private ProjectileData projectileData;

    /// <summary>
    /// Delays the first start of the crawl loop; after that the timer is paused so the loop start
    /// does not repeat.
    /// </summary>
    public Timer moveLoopDelay = new Timer(1);
	
	public GatlinSpider () {}
			
	public override void BaseCreature_OnInit() 
	{
        targetFactionID = (int)Faction.Player;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;

        scriptedEntity.maxVel = new Vector2(8, 20);

        projectileData = EGame.i.getDatabase().getTangible<ProjectileData>("stung");

        // Falls back to 20 when "crawl_speed" is not in the custom data.
        if (!scriptedEntity.data.customData.getFloat("crawl_speed", out CHASE_SPEED, CHASE_SPEED))
            CHASE_SPEED = 20;

        if (!scriptedEntity.data.customData.getFloat("wander_speed", out WANDER_SPEED, WANDER_SPEED))
            WANDER_SPEED = 10;

        // With the defaults, wander speed ends in [10, 15) and chase speed in [20, 35), so spiders
        // of the same type move at different speeds.
        WANDER_SPEED = WANDER_SPEED + (float)(rand.NextDouble() * 5);
        CHASE_SPEED = CHASE_SPEED + (float)(rand.NextDouble() * 15);

        // Picks the starting direction at random, 50/50; the states keep this sign and scale only
        // its size.
        scriptedEntity.accel.x = (rand.NextDouble() > .5) ? -WANDER_SPEED : WANDER_SPEED;

        SetAnimation("Crawl");

        if (!gc.net.IsClient)
            FSM.ChangeState(ScordWander.i);
    }

    public override void BaseCreature_OnCheck(Entity other)
    {
        if (other.factionID == (int)Faction.Player)
        {
            // The attackSound timer limits the bite sound to once per 1.5 seconds of contact.
            if (attackSound.expired())
            {
                attackSound.reset();
                PlaySound("Bite", true);
            }
        }
    }

    public override void BaseCreature_Update()
    {
        if (moveLoopDelay.expired())
        {
            moveLoopDelay.reset();
            moveLoopDelay.pause();
            PlayLoop("SpiderLoop");
        }

        // Leaving the ground marks a jump and stops the crawl loop; the next grounded update plays
        // the landing sound and restarts the loop.
        if (!scriptedEntity.standing)
        {
            hasJumped = true;
            StopLoop("SpiderLoop");
        }

        if (scriptedEntity.standing && hasJumped)
        {
            PlaySound("SpiderJump", true);
            hasJumped = false;
            PlayLoop("SpiderLoop");
        }

        base.BaseCreature_Update();
    }

    /// <summary>
    /// Sets an upward velocity as a negative y, the same sign convention the states use for their
    /// jumps.
    /// </summary>
    public void forceJump(int jumpPower)
    {
        scriptedEntity.vel.y = -jumpPower;
    }

    public void Fire()
    {
        // Restarting attackPause keeps the attack state from entering the sting again until 1.5
        // seconds have passed.
        attackPause.reset();

        // Fires right when the animation is flipped and left otherwise.
        Vector2 forward = scriptedEntity.currentAnim.flipX ? Vector2.right : -Vector2.right;
        ProjectileConfig config = new ProjectileConfig()
        {
            position = scriptedEntity.pos,
            muzzleForward = forward,

            fireSpeed = 40f,
            maxLifeTime = 3f,

            brightness = 0.78f,
            lightRadius = 3f
        };

        FireProjectile(projectileData, config);
    }
}
