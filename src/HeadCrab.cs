/*
 * Drives a ground crawler that wanders, chases a player target, jumps at walls and spits fire
 * projectiles. HeadCrab holds tuning and timers shared with three singleton states. HeadCrabWander
 * patrols until a hate target appears. HeadCrabAttack runs at the target and switches to
 * HeadCrabSpit when close, grounded and off cooldown, and HeadCrabSpit freezes, fires once and
 * returns after a short pause. Lower y is up: jumps set negative y velocity, and a target above
 * has a smaller y. The first state is set only when not a network client.
 */
using UnityEngine;

[Factory("Creatures", "HeadCrab")]
public class HeadCrab : BaseCreature {

	public TraceResult lastTrace;
	/// <summary>
	/// Seconds spent pressed against a wall; each state resets it when it turns or leaves the wall.
	/// </summary>
	public float wallGrindTime;
    public float speedVariation;

    /// <summary>
    /// Random delay between target-following jumps in HeadCrabAttack.
    /// </summary>
    public Timer jumpTimer = new Timer(1.5f);
    public Timer jumpSoundCoolDown = new Timer(1.2f);

    public Timer attackSound = new Timer(1.5f);


    /// <summary>
    /// HeadCrabSpit holds for these 0.5 s after SpitFire resets it.
    /// </summary>
    public Timer attackPause = new Timer(0.5f);

    public float CHASE_SPEED;
    public float WANDER_SPEED;

    public bool lastDirection;
    /// <summary>
    /// True while airborne; used to play the landing sound once and to block spitting mid-air.
    /// </summary>
    public bool hasJumped;




    /// <summary>
    /// Reset when leaving HeadCrabSpit, so the next spit needs at least 1 s back in HeadCrabAttack.
    /// </summary>
    public Timer spitCoolDown = new Timer(1f);
    /// <summary>
    /// Distance within which HeadCrabAttack switches to HeadCrabSpit.
    /// </summary>
    public float attackRange = 20f;


    public override void BaseCreature_OnInit()
    {
        targetFactionID = (int)Faction.Player;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;

        scriptedEntity.gravityFactor = 1;
        scriptedEntity.maxVel = new Vector2(8f, 20f);

        //speed related values

        if(!scriptedEntity.data.customData.getFloat("ChaseSpeed", out CHASE_SPEED, CHASE_SPEED)) {
            // This default is used only when the key is missing.
            CHASE_SPEED = 20f;
        }

        if(!scriptedEntity.data.customData.getFloat("WanderSpeed", out WANDER_SPEED, WANDER_SPEED)) {
            WANDER_SPEED = 10f;
        }

        // Each crab gets its own speeds: wander adds 0 to 5 and chase adds 0 to 15, so the
        // defaults end up in 10–15 and 20–35.
        WANDER_SPEED += (float)(rand.NextDouble() * 5f);
        CHASE_SPEED += (float)(rand.NextDouble() * 15f);

        // Random starting direction; the states keep its sign through Mathf.Sign.
        scriptedEntity.accel.x = (rand.NextDouble() > 0.5f) ? -WANDER_SPEED : WANDER_SPEED;

        SetAnimation("HeadCrabWalk");

        if(!gc.net.IsClient)
        {
            this.FSM.ChangeState(HeadCrabWander.i);
        }

    }

    public override void BaseCreature_OnCheck(Entity other)
    {
        if (other.factionID == (int)Faction.Player && attackSound.expired())
        {
            attackSound.reset();
            PlaySound("HCAttack", true);
        }
    }

    public override void BaseCreature_Update()
    {
        // Leaving the ground marks the jump and stops the walking loop.
        if (!scriptedEntity.standing)
        {
            hasJumped = true;
            StopLoop("HCWalk");
        }

        //= IS HE STANDING?
       
        if (scriptedEntity.standing && hasJumped)
        {
            
            // On the first grounded update after a jump, plays the landing sound and restarts the
            // walk loop.
            PlaySound("HCLand", true);
            hasJumped = false;
            PlayLoop("HCWalk");
        }

        base.BaseCreature_Update();
    }

    public void forceJump(int jumpPower)
    {
        // Negative y velocity is upward in this world.
        scriptedEntity.vel.y = -jumpPower;
    }

    /// <summary>
    /// Spits the fire.
    /// </summary>
    public void SpitFire()
    {
        var projPos = scriptedEntity.pos;

        // Without a hate target nothing is fired and attackPause is not reset.
        if (mostHated == null) { return; }

        attackPause.reset();

        // Moves the spawn point 1.25 upward.
        projPos.y -= 1.25f;

        // Aims 40 degrees upward toward the facing side: flipX turns (1,0) by -40 to about (0.77,
        // -0.64), otherwise (-1,0) turns by 40 to about (-0.77, -0.64).
        var rot_z = scriptedEntity.currentAnim.flipX ? Quaternion.Euler(0.0f, 0.0f, -40.0f) : Quaternion.Euler(0.0f, 0.0f, 40.0f);
        var x = scriptedEntity.currentAnim.flipX == true ? 1 : -1;
        var v = new Vector2(x, 0);

        v = rot_z * v;

        Entity e = scriptedEntity;

        var pConfig = new ProjectileConfig();
        pConfig.position = projPos;
        pConfig.muzzleForward = v.normalized;
        // Speed grows with distance; rand.Next(-4, 4) gives -4 to 3, so a target 10 units away
        // gives 18 to 25.
        pConfig.fireSpeed = 10 + rand.Next(-4, 4) + 1.2f * Vector2.Distance(MostHated.GetPosition(), scriptedEntity.pos);
        pConfig.maxLifeTime = 5f;
        pConfig.brightness = 0.23f;
        pConfig.lightRadius = 5;

        PlaySound("HCSpitAttack", true);

        FireProjectile(EGame.i.getDatabase().getTangible<ProjectileData>("base:FireSpitProjectile"), pConfig);
    }
}

/// <summary>
/// Chase state: runs at CHASE_SPEED toward the most hated target, jumps at walls and toward higher
/// targets, and hands off to HeadCrabSpit.
/// </summary>
public class HeadCrabAttack : FState<BaseCreature> {

    private const float MAX_WALL_TIME = 1f;
    private const float PLAYER_OFFSET = 3f; // just go a little under the player so we has less chance of getting stuck.

    public static HeadCrabAttack i = new HeadCrabAttack();

    public void doEnter( FSM<BaseCreature> fsm , HeadCrab entity) {

        entity.scriptedEntity.maxVel = new Vector2(8f, 20f); //so, how fast do you want to go?

        // Keeps the current direction but switches to chase speed; Mathf.Sign of 0 is 1.
        entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);

        entity.wallGrindTime = 0;
        // The first jump is allowed after a random 0 to 2 s.
        entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2f));
    }

    public void collideTerrain(FSM<BaseCreature> fsm, HeadCrab entity, TraceResult trace) {
        if(trace.collision.x && entity.scriptedEntity.standing) {
            // Hitting a wall while grounded triggers a jump.
            entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);
        }
        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, HeadCrab entity) {
        if(entity.MostHated != null)
        {
            if(!entity.hasJumped)
            {
                // Spits only when grounded, within attackRange and off cooldown.
                if(Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < entity.attackRange)
                {
                    if(entity.spitCoolDown.expired())
                    {
                        fsm.ChangeState(HeadCrabSpit.i);
                    }
                }
            }
        }

        // Wall contact comes from the last terrain trace; after 1 s against the wall the direction
        // reverses.
        if(entity.lastTrace.collision.x) { 
			entity.wallGrindTime += gc.system.tick;

             //time to turn around
			if(entity.wallGrindTime >= MAX_WALL_TIME) {
				entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;
				entity.wallGrindTime = 0;
			}
		}
        else {
            entity.wallGrindTime = 0;

            if(entity.MostHated != null) {

                //make sure we are going in the right x direction
                if(entity.scriptedEntity.standing) {
                    // Turns toward the target only while standing, so mid-air direction is kept.
                    entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);
                }


                //= We want to jump up if they are up (with random timers)

                if(entity.scriptedEntity.standing) { 
                    // Jumps only when the target is more than PLAYER_OFFSET above, with a 70%
                    // chance per expiry, then re-arms for 0 to 2 s.
                    if(entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - PLAYER_OFFSET && (entity.jumpTimer.expired())) {

                        //when its not neccessary, time jump less frequently.
                        if(BaseCreature.rand.NextDouble() > 0.3) { entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity); }
                        entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2f));
                    }
                }
            }
        }

    }

    public void OnHateChange(FSM<BaseCreature> fsm, HeadCrab entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
        if(newTarget == null)
        {
            fsm.ChangeState(HeadCrabWander.i);
        }
    }

    /// <summary>
    /// Returns CreatureData.jumpPower plus a random 0 to 20.
    /// </summary>
    public float TheJumpPower(float powerVariance, HeadCrab crab)
    {
        var jumpPowerVal = crab.CreatureData.jumpPower + (float)(BaseCreature.rand.NextDouble() * 20f);

        return jumpPowerVal;
    }


}


public class HeadCrabSpit : FState<BaseCreature>
{
    public static HeadCrabSpit i = new HeadCrabSpit();

    public void doEnter( FSM<BaseCreature> fsm , HeadCrab entity)
    {
        entity.SetAnimation("HeadCrabSpit");
        // Zeroing vel and maxVel holds the crab still; HeadCrabAttack.doEnter restores maxVel.
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.maxVel = Vector2.zero;
        entity.SpitFire();
    }

    /// <summary>
    /// Executes the entity
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void doExecute(FSM<BaseCreature> fsm, HeadCrab entity)
    {
        // After the pause, starts the 1 s spit cooldown and goes back to chasing.
        if (entity.attackPause.expired() )
        {
            entity.spitCoolDown.reset();
            entity.SetAnimation("HeadCrabIdle");
            fsm.ChangeState(HeadCrabAttack.i);
        }
    }
}

public class HeadCrabWander : FState<BaseCreature>
{

    private const float MAX_WALL_TIME = 2f;

    public static HeadCrabWander i = new HeadCrabWander();
    public void doEnter( FSM<BaseCreature> fsm , HeadCrab entity)
    {
        entity.scriptedEntity.maxVel = new Vector2(8f, 20f); //so, how fast do you want to go?
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0;
    }

    public void collideTerrain( FSM<BaseCreature> fsm , HeadCrab entity , TraceResult trace)
	{
		// Grounded wall hits jump with an 80% chance, at plain jumpPower.
		if(trace.collision.x && entity.scriptedEntity.standing && BaseCreature.rand.NextDouble() > 0.2) {
			entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
		}
        entity.lastTrace = trace;
	}

    /// <summary>
    /// Executes the enty
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void doExecute( FSM<BaseCreature> fsm, HeadCrab entity)
	{
		//every once in a while...
		if(entity.lastTrace.collision.x)
		{
            entity.wallGrindTime += gc.system.tick;
            // After 2 s at a wall, each tick has a 50% chance to reverse at WANDER_SPEED.
            if (entity.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5)
            {
                entity.scriptedEntity.accel.x = entity.WANDER_SPEED * -Mathf.Sign(entity.scriptedEntity.accel.x);
                entity.wallGrindTime = 0;
            }
        }
		else
		{
			entity.wallGrindTime = 0;
		}
	}

    public void OnHateChange(FSM<BaseCreature> fsm, HeadCrab entity, IAggroTarget oldTarget, IAggroTarget newTarget) {
        // Any new target starts the chase.
        if(newTarget != null) {
            fsm.ChangeState(HeadCrabAttack.i);
        }
    }

}
