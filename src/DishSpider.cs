/*
 * A ground creature and its four behaviour states. On init it reads its chase and wander speeds,
 * adds random bonuses, picks a random starting direction and, when not a network client, enters
 * Wander. Wander switches to Attack once a hate target appears. Attack chases the target, jumps
 * toward it, and changes to Buffing within 14 units. Buffing stands still, applies debuffEffect to
 * nearby players each time debuffTimer expires, and flees into Scared within 7 units. Scared runs
 * until scaredTimer expires and then returns to Attack. Each state is a single static instance
 * that keeps its per-creature data on the DishSpider.
 */
using System;
using UnityEngine;

[Factory("Creatures", "DishSpider")]
public class DishSpider : BaseCreature
{
    /// <summary>
    /// Last trace passed to a state's collideTerrain; doExecute reads its x collision to measure
    /// wall grinding.
    /// </summary>
    public TraceResult lastTrace;
    /// <summary>
    /// Time of continuous sideways wall contact, summed from gc.system.tick and cleared when
    /// contact ends or the direction flips.
    /// </summary>
    public float wallGrindTime = 0;
    public float speedVariation = 0;
    public Timer jumpTimer = new Timer(1.5d);
    public Timer jumpSoundCoolDown = new Timer(1.2d); 
    public float CHASE_SPEED;
    public float WANDER_SPEED;
    public bool lastDirection;
    public bool hasJumped = false;
    public Timer attackSound = new Timer(1.5d);
    /// <summary>
    /// Used by Buffing as a grace period after the target is lost and by Scared as the flight time.
    /// </summary>
    public Timer scaredTimer = new Timer(1.5d);
    /// <summary>
    /// Period between DoDebuff calls while in Buffing.
    /// </summary>
    public Timer debuffTimer = new Timer(5d);
    /// <summary>
    /// Delays the first start of the DishLoop sound.
    /// </summary>
    public Timer moveLoopDelay = new Timer(1.0d);

    public string debuffEffect = string.Empty;

    public override void BaseCreature_OnInit()
    {
        targetFactionID = 1;//targets the alien
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1;
        scriptedEntity.maxVel = new Vector2(8, 20);
        faceMostHated = false;
        faceVelocity = true;

        // When getFloat returns false, the fixed defaults 20 (chase) and 10 (wander) are used.
        if(!scriptedEntity.data.customData.getFloat("movementSpeed", out CHASE_SPEED, CHASE_SPEED))
        {
            CHASE_SPEED = 20f;
        }
        if(!scriptedEntity.data.customData.getFloat("wanderSpeed", out WANDER_SPEED, WANDER_SPEED))
        {
            WANDER_SPEED = 10f;
        }
        // Each creature gets its own speeds: wander gains 0 to under 5 and chase 0 to under 15, so
        // a default spider wanders at 10 to 15 and chases at 20 to 35.
        WANDER_SPEED += (float)(rand.NextDouble() * 5);
        CHASE_SPEED += (float)(rand.NextDouble() * 15);



        // The starting direction is random, and the states later keep its sign through
        // Mathf.Sign(accel.x).
        scriptedEntity.accel.x = rand.NextDouble() > 0.5 ? -WANDER_SPEED : WANDER_SPEED;

        SetAnimation("Idle");
        debuffEffect = scriptedEntity.data.GetCustomString("debuffEffect");
        if(debuffEffect == string.Empty)
        {
            debuffEffect = string.Empty;
        }
        // Only a non-client starts the state machine here.
        if (!gc.net.IsClient)
            FSM.ChangeState(DishSpiderWander.i);
    }

    public override void BaseCreature_OnCheck(Entity other)
    {
        // The attack sound plays at most once per expiry of attackSound, however many faction-1
        // entities are touched.
        if(other.factionID == 1 && attackSound.expired())
        {
            attackSound.reset();
            PlaySound("DishAttack", true);
        }
    }
    public override void BaseCreature_Update()
    {
        // Once the initial delay expires, the loop starts and the timer is reset and paused; later
        // restarts come from the landing branch below.
        if(moveLoopDelay.expired())
        {
            moveLoopDelay.reset();
            moveLoopDelay.pause();
            PlayLoop("DishLoop");
        }
        // Leaving the ground marks a jump and stops the loop; touching down plays DishLand once
        // and restarts it.
        if (!scriptedEntity.standing)
        {
            hasJumped = true;
            StopLoop("DishLoop");
        }
        if (scriptedEntity.standing && hasJumped)
        {
            PlaySound("DishLand", true);
            hasJumped = false;
            PlayLoop("DishLoop");
        }
        base.BaseCreature_Update();
    }

    public void forceJump(int jumpPower)
    {
        // Negative y velocity matches the sign the states use for jumps.
        scriptedEntity.vel.y = -jumpPower;
    }

    public void DoDebuff()
    {
        // Results fill a fixed 25-slot array, and the loop stops at the first empty slot, so at
        // most 25 entities within range 25 are examined; only players receive debuffEffect.
        Entity[] entities = new Entity[25];
        this.scriptedEntity.EOSWorld.getEntitiesInRange(this.scriptedEntity.pos, 25f, null, ref entities);
        for(int i = 0; i < entities.Length; i++)
        {
            if(entities[i] == null)
            {
                break;
            }
            if(entities[i].entityTypeID != EntityType.Player)
            {
                continue;
            }
            else
            {
                (entities[i] as PlayerEntity).ApplyEffect(debuffEffect, this.scriptedEntity);
            }
        }
    }
}

public class DishSpiderAttack : FState<BaseCreature>
{
    const float MAX_WALL_TIME = 1;
    const float PLAYER_OFFSET = 3;//if the player is less than this number, don't try to move up to them
    public static DishSpiderAttack i = new DishSpiderAttack();

    /// <summary>
    /// Keeps the current horizontal direction at chase speed and picks a random first jump delay of
    /// 0 to under 2; Mathf.Sign gives 1 for 0, so a spider with no acceleration heads toward
    /// positive x.
    /// </summary>
    public void doEnter(FSM<BaseCreature> fsm, DishSpider entity)
    {
        entity.scriptedEntity.maxVel = new Vector2(8, 20);
        entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0;
        entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
    }

    public void collideTerrain(FSM<BaseCreature> fsm, DishSpider entity, TraceResult trace)
    {
        // Running into a wall sideways while standing makes the spider jump with TheJumpPower.
        if (trace.collision.x && entity.scriptedEntity.standing)
        {
            entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);
        }
        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, DishSpider entity)
    {
        // Within 14 units the state changes to Buffing; the rest of this method still runs for
        // this tick.
        if(entity.MostHated != null && Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < 14)
        {
            fsm.ChangeState(DishSpiderBuffing.i);
        }
        if (entity.lastTrace.collision.x)
        {
            entity.wallGrindTime += gc.system.tick;
            // After MAX_WALL_TIME (1) of grinding against a wall, the acceleration reverses and
            // the count restarts.
            if (entity.wallGrindTime >= MAX_WALL_TIME)
            {
                entity.scriptedEntity.accel.x = -entity.scriptedEntity.accel.x;
                entity.wallGrindTime = 0;
            }
        }
        else
        {
            entity.wallGrindTime = 0;
            if (entity.MostHated != null)
            {
                if (entity.scriptedEntity.standing)
                    entity.scriptedEntity.accel.x = entity.CHASE_SPEED * Mathf.Sign(entity.MostHated.GetPosition().x - entity.scriptedEntity.pos.x);
                if (entity.scriptedEntity.standing)
                {
                    // Jumps use negative y, so this only fires when the target is more than
                    // PLAYER_OFFSET above: with the spider at y 20, a target at 15 passes (15 <
                    // 17) and a target at 18 does not.
                    if(entity.MostHated.GetPosition().y < entity.scriptedEntity.pos.y - PLAYER_OFFSET)
                        if (entity.jumpTimer.expired())
                        {
                            // When the jump timer expires the spider jumps with a 70% chance, and
                            // either way the timer is re-armed with a random 0 to under 2.
                            if(BaseCreature.rand.NextDouble() > 0.3)
                                entity.scriptedEntity.vel.y = -TheJumpPower(20f, entity);

                            entity.jumpTimer.set((float)(BaseCreature.rand.NextDouble() * 2));
                        }
                }
            }
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, DishSpider entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        // Losing the hate target drops back to Wander.
        if (newTarget == null)
            fsm.ChangeState(DishSpiderWander.i);
    }

    //the jump power is somewhat random
    public float TheJumpPower(float powerVariance, DishSpider entity)
    {
        // Adds a random 0 to under 20 to jumpPower; a jumpPower of 30 yields 30 to just under 50.
        float jumpPower = entity.CreatureData.jumpPower + (float)(BaseCreature.rand.NextDouble() * 20);
        return jumpPower;
    }
}

public class DishSpiderBuffing : FState<BaseCreature>
{
    public static DishSpiderBuffing i = new DishSpiderBuffing();

    public void doEnter(FSM<BaseCreature> fsm, DishSpider entity)
    {
        // Clears all motion and allows no horizontal speed, so the spider stays in place while
        // buffing.
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);
        entity.SetAnimation("Buff");
    }

    public void doExecute(FSM<BaseCreature> fsm, DishSpider entity)
    {
        // Each expiry of debuffTimer applies debuffEffect to players in range, and then the timer
        // restarts.
        if(entity.debuffTimer.expired())
        {
            entity.debuffTimer.reset();
            entity.DoDebuff();
        }
        if(entity.MostHated != null)
        {
            // While a target exists scaredTimer is held reset, so the grace period only counts
            // down after the target is gone; within 7 units the spider flees instead.
            entity.scaredTimer.reset();
            if (Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.GetPosition()) < 7)
            {
                entity.SetAnimation("Idle");
                fsm.ChangeState(DishSpiderScared.i);
            }
        }
        else
        {
            if (entity.scaredTimer.expired())
            {
                entity.SetAnimation("Idle");
                fsm.ChangeState(DishSpiderWander.i);
            }
        }
    }
}

public class DishSpiderScared : FState<BaseCreature>
{
    public static DishSpiderScared i = new DishSpiderScared();

    public void doEnter(FSM<BaseCreature> fsm, DishSpider entity)
    {
        entity.scriptedEntity.maxVel = new Vector2(8, 20);
        // With no target the direction is a horizontal random value from rand.Range(-1, 1); with
        // one, it is the unit vector pointing away from the target.
        Vector2 dir = Vector2.right * BaseCreature.rand.Range(-1, 1);
        if(entity.MostHated != null)
        {
            dir = (entity.scriptedEntity.GetPosition() - entity.MostHated.GetPosition()).normalized;
        }
        // The flight accelerates at CHASE_SPEED along dir, and scaredTimer sets how long it lasts
        // before the state returns to Attack.
        entity.scriptedEntity.accel = entity.CHASE_SPEED * dir;
        entity.scaredTimer.reset();
        entity.SetAnimation("Idle");

    }

    public void doExecute(FSM<BaseCreature> fsm, DishSpider entity)
    {
        if (entity.scaredTimer.expired())
        {
            fsm.ChangeState(DishSpiderAttack.i);
        }
    }


}
public class DishSpiderWander : FState<BaseCreature>
{
    /// <summary>
    /// Wander waits longer at walls than Attack (2 versus 1), and after that it turns with only a
    /// 50% chance each tick.
    /// </summary>
    const float MAX_WALL_TIME = 2;
    public static DishSpiderWander i = new DishSpiderWander();

    public void doEnter(FSM<BaseCreature> fsm, DishSpider entity)
    {
        entity.scriptedEntity.maxVel = new Vector2(8,20);
        // Keeps the current direction at wander speed; an acceleration of 0 counts as positive.
        entity.scriptedEntity.accel.x = entity.WANDER_SPEED * Mathf.Sign(entity.scriptedEntity.accel.x);
        entity.wallGrindTime = 0;
    }

    public void collideTerrain(FSM<BaseCreature> fsm, DishSpider entity, TraceResult trace)
    {
        if (trace.collision.x && entity.scriptedEntity.standing)
        {
            // Wall contact while standing triggers a jump with an 80% chance, using
            // CreatureData.jumpPower without the random bonus.
            if (BaseCreature.rand.NextDouble() > 0.2)
            {
                entity.scriptedEntity.vel.y = -entity.CreatureData.jumpPower;
            }
        }
        entity.lastTrace = trace;
    }

    public void doExecute(FSM<BaseCreature> fsm, DishSpider crab)//the wander state is when crabbo just moves around not worrying about its hate
    {
        if (crab.lastTrace.collision.x)
        {
            crab.wallGrindTime += gc.system.tick;
            if (crab.wallGrindTime >= MAX_WALL_TIME && BaseCreature.rand.NextDouble() > 0.5)
            {
                crab.scriptedEntity.accel.x = crab.WANDER_SPEED * -Mathf.Sign(crab.scriptedEntity.accel.x);
                crab.wallGrindTime = 0;
            }
        }
        else
        {
            crab.wallGrindTime = 0;
        }
    }

    public void OnHateChange(FSM<BaseCreature> fsm, DishSpider entity, IAggroTarget oldTarget, IAggroTarget newTarget)
    {
        // Any new hate target starts Attack.
        if (newTarget != null)
            fsm.ChangeState(DishSpiderAttack.i);
    }
}
