/*
 * Defines a jumping creature and the three state-machine states that drive it. On init it sets
 * collision and speed limits, picks a random facing and reads custom data, and a non-client then
 * enters LeaperWanderChoice. The wander and pursue states hold it still until wanderTimer expires
 * while it is standing. They then pick a jump index and a direction and switch to LeaperJump,
 * which launches through UseRocketPack and hands back once the creature has landed with no active
 * jump. Landings can set off a short-range blast that damages nearby players.
 */
using System;
using UnityEngine;
using Jurassic;

[Factory("Creatures", "Leaper")]
public class Leaper : BaseCreature
{
    public JumpSetting jumpSetting;
    public int jumpSelection;
    public float directionSelect;
    public int leaperSetting;

    /// <summary>
    /// Field initializers cannot use instance members, so rand is static here. Each instance rolls
    /// its three base strengths once, and UseRocketPack adds a second roll on every jump, so the
    /// forward power of entry 0 ends up between 4 and 12.
    /// </summary>
    private JumpSetting[] jumpSettings = new JumpSetting[]
    {
        new JumpSetting
        {
            maxVel = new Vector2(10,50),
            forwardPower = 8 + rand.Next(-2,3),
            jumpPower = 20 + rand.Next(-5,5)
        },
        new JumpSetting
        {
            maxVel = new Vector2(10,50),
            forwardPower = 12 + rand.Next(-2,3),
            jumpPower = 30 + rand.Next(-5,5)
        },
        new JumpSetting
        {
            maxVel = new Vector2(13,50),
            forwardPower = 13 + rand.Next(-2,3),
            jumpPower = 35 + rand.Next(-5,5)
        }
    };

    public Timer wanderTimer = new Timer(1.8);
    public float wanderTimeSet = 1.8f;

    public Timer jumpBuffer = new Timer(1.5);
    public Timer aoeBuffer = new Timer(1.5);
    
    public override void BaseCreature_OnInit()
	{
        targetFactionID = 1;

        scriptedEntity.nearEntityRange = .01f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = new Vector2(8, 20);

        SetAnimation("IdleA");
        
        int rn;
        if (rand.NextDouble() > 0.5)
        {
            rn = 1;

        } else
        {
            rn = -1;
        }

        // Picks 1 or -1 with equal odds, which sets flipX to true or false.
        UpdateDirection(rn);

        faceMostHated = false;

        CustomTangibleLoad();

        if (gc.net.IsClient == false)
            this.FSM.ChangeState(LeaperWanderChoice.i);

        base.BaseCreature_OnInit();
	}

    public void StopRocketJump()
    {
        scriptedEntity.maxVel = new Vector2(13, 20);
        // A null jumpSetting is what LeaperJump waits for before it leaves the jump state.
        jumpSetting = null;
    }

    public void UpdateDirection(float direction)
    {
        // Only exactly 1 flips the sprite; -1 or any other value clears flipX.
        if(direction == 1)
        {
            scriptedEntity.currentAnim.flipX = true;
        } else
        {
            scriptedEntity.currentAnim.flipX = false;
        }
    }

    public void UseRocketPack(int jumpTypeIndex, float direction)
    {
        // A jump starts only from the ground, and not while the current jump reports itself
        // blocked.
        if (!scriptedEntity.standing)
        {
            return;
        }

        if(jumpSetting != null && jumpSetting.IsBlocked())
        {
            return;
        }

        // The table entry is copied so that the per-jump jitter never changes the stored base
        // values.
        jumpSetting = new JumpSetting
        {
            maxVel = jumpSettings[jumpTypeIndex].maxVel,
            forwardPower = jumpSettings[jumpTypeIndex].forwardPower,
            jumpPower = jumpSettings[jumpTypeIndex].jumpPower
        };
        jumpSetting.forwardPower += rand.Next(-2, 3);
        jumpSetting.jumpPower += rand.Next(-5, 5);
        jumpSetting.direction = direction;
        jumpSetting.set(scriptedEntity);


        SetAnimation("JumpA");
        PlaySound("ItemThrow", true);
    }

    public override void BaseCreature_OnStandingStateChange(bool newStandingState)
    {
        // The blast fires only for leaperSetting 0, on landing, and after aoeBuffer has run out;
        // the thud below plays on every landing whatever the setting.
        if(leaperSetting == 0)
        if (newStandingState)
        {
            if (aoeBuffer.expired())
            {
                AoEDamage();
            }
        }

        if(newStandingState)
        {
            this.PlaySound("ThudLarge", true);
        }
    }
    public void AoEDamage()
    {
        aoeBuffer.reset();

        AnimationEffect effect = new AnimationEffect(scriptedEntity.pos.x, scriptedEntity.pos.y, "explosion", 128, 64, 0.05f,
        new int[]
        {
            0,1,2,3,4,5,6,7
        },
        false);

        scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.Foreground, effect);

        // At most 16 entities are gathered within range 7.
        Entity[] entities = new Entity[16];

        scriptedEntity.currentWorld.getEntitiesInRange(scriptedEntity.pos - scriptedEntity.offset, 7, null, ref entities);

        foreach(Entity entity in entities)
        {
            // The scan ends at the first empty slot, so entries after it are not checked.
            if (entity == null) { return; }

            if (entity.factionID == 1)
            {
                
                // Distance is measured from the centre of the creature's box, which is pos plus
                // half its size. A hit needs to be within 5 overall and within 3 vertically.
                Vector2 centerLeaper = scriptedEntity.pos;
                centerLeaper.x = centerLeaper.x + scriptedEntity.size.x / 2;
                centerLeaper.y = centerLeaper.y + scriptedEntity.size.y / 2;

                if (Vector2.Distance(entity.pos, centerLeaper) <= 5 && Mathf.Abs(entity.pos.y - centerLeaper.y) <= 3)
                {
                    if (entity.entityTypeID == EntityType.Player)
                    {
                        EoSEntity obj = (EoSEntity)entity;
                        obj.receiveDamage(DamageType.Kinetic, this.CreatureData.contactDamage + 5, scriptedEntity, DamageInfo.None, true);
                    }
                }
            }
        }
    }

    public void CustomTangibleLoad()
    {
        this.CreatureData.customData.getFloat("wanderTimer", out wanderTimeSet, 1.8f);
        this.CreatureData.customData.getInt("leaperSetting", out leaperSetting, 0);
    }
}

public class LeaperJump : FState<BaseCreature>
{
    public static LeaperJump i = new LeaperJump();
    public void doEnter(FSM<BaseCreature> fsm, Leaper entity)
    {
        // UseRocketPack returns without launching when the creature is not standing, leaving
        // jumpSetting unchanged.
        entity.UseRocketPack(entity.jumpSelection, entity.directionSelect);
        entity.UpdateDirection(entity.directionSelect);
        entity.jumpBuffer.reset();
        entity.SetAnimation("JumpA");
    }

    public void doExecute(FSM<BaseCreature> fsm, Leaper entity)
    {
        if (entity.jumpSetting != null && !entity.jumpSetting.IsJumping())
        {
            entity.StopRocketJump();
        }

        // While it is grounded the creature is stopped and its horizontal speed cap is set to 0,
        // so it cannot slide.
        if (entity.scriptedEntity.standing)
        {
            entity.SetAnimation("IdleA");
            entity.UpdateDirection(entity.directionSelect);
            entity.scriptedEntity.vel = Vector2.zero;
            entity.scriptedEntity.accel = Vector2.zero;
            entity.scriptedEntity.maxVel = new Vector2(0, 20);
        }

        // Leaves only once the creature has landed and StopRocketJump has ended the jump.
        if (entity.scriptedEntity.standing && entity.jumpSetting == null)
        {

            if (entity.MostHated != null)
            {
                fsm.ChangeState(LeaperPursueChoice.i);
            }
            else
            {
                fsm.ChangeState(LeaperWanderChoice.i);
            }
        }
    }
}

public class LeaperPursueChoice : FState<BaseCreature>
{
    public static LeaperPursueChoice i = new LeaperPursueChoice();
    public void doEnter(FSM<BaseCreature> fsm, Leaper entity)
    {
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);
        entity.SetAnimation("IdleA");
        entity.wanderTimer.reset();
    }

    public void doExecute(FSM<BaseCreature> fsm, Leaper entity)
    {
        if (entity.MostHated != null)
        {
            if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
            {
                // dir points from the target to this creature, so a dir.x above -0.1 picks
                // direction -1; for example, a dir.x of -0.05 still gives -1.
                Vector2 dir = entity.scriptedEntity.pos - entity.MostHated.GetPosition();
                dir = dir.normalized;

                // distanceCheck is true at or above its argument, so the chain picks index 2 at 20
                // or more, 1 from 10 up to 20, and 0 below 10. A distance of 12 fails the first
                // test and passes the second, giving 1. The test against 0 catches every remaining
                // distance.
                if (distanceCheck(20, entity))
                {
                    entity.jumpSelection = 2;
                    entity.directionSelect = dir.x > -0.1f ? -1 : 1;
                    fsm.ChangeState(LeaperJump.i);
                    return;
                }
                else if (distanceCheck(10, entity))
                {
                    entity.jumpSelection = 1;
                    entity.directionSelect = dir.x > -0.1f ? -1 : 1;
                    fsm.ChangeState(LeaperJump.i);
                    return;
                }
                else if (distanceCheck(5, entity))
                {
                    entity.jumpSelection = 0;
                    entity.directionSelect = dir.x > -0.1f ? -1 : 1;
                    fsm.ChangeState(LeaperJump.i);
                    return;
                }
                else if (distanceCheck(0, entity))
                {
                    entity.jumpSelection = 0;
                    entity.directionSelect = dir.x > -0.1f ? -1 : 1;
                    fsm.ChangeState(LeaperJump.i);
                    return;
                }
                
            }
        }
        else
        {
            fsm.ChangeState(LeaperWanderChoice.i);
        }
    }
    public Boolean distanceCheck(float _distance, Leaper entity)
    {
        // MostHated must be non-null here; the only caller checks it first.
        if (Vector2.Distance(entity.MostHated.GetPosition(), entity.scriptedEntity.pos) >= _distance)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}

public class LeaperWanderChoice : FState<BaseCreature>
{
    public static LeaperWanderChoice i = new LeaperWanderChoice();
    public void doEnter(FSM<BaseCreature> fsm, Leaper entity)
    {
        entity.scriptedEntity.vel = Vector2.zero;
        entity.scriptedEntity.accel = Vector2.zero;
        entity.scriptedEntity.maxVel = new Vector2(0, 20);
        entity.SetAnimation("IdleA");
        // Waits for wanderTimeSet, read from custom data, rather than the 1.8 given at
        // construction.
        entity.wanderTimer.set(entity.wanderTimeSet);
    }
    public void doExecute(FSM<BaseCreature> fsm, Leaper entity)
    {
        if (entity.wanderTimer.expired() && entity.scriptedEntity.standing)
        {
                // Next(0, 3) picks one of the three table entries, 0 to 2.
                entity.jumpSelection = BaseCreature.rand.Next(0, 3);
                entity.directionSelect = BaseCreature.rand.NextDouble() > 0.5 ? 1: -1;
                fsm.ChangeState(LeaperJump.i);
        }
    }
}
