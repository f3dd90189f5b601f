/*
 * A creature that wanders, hops obstacles with one of three rocket jumps, and freezes in mid-air
 * once it has a hated target. Only the host runs movement and the state machine, which starts in
 * TorpedoPenguinWander; clients just pick animations. The jump in progress is kept in jumpSetting
 * until IsJumping reports false, at which point StopRocketJump zeroes vertical speed and clears
 * it.
 */
using System;
using UnityEngine;

[Factory("Creatures", "TorpedoPenguin")]
public class TorpedoPenguin : BaseCreature
{
    JumpSetting jumpSetting = null;
    /// <summary>
    /// Per-instance jump presets that differ only in jumpPower. UseRocketPack picks one by index.
    /// </summary>
    JumpSetting[] jumpSettings = new JumpSetting[]
    { 
        new JumpSetting{ maxVel = new Vector2(10, 20), forwardPower = 8.0f, jumpPower = 8.0f },
        new JumpSetting{ maxVel = new Vector2(10, 20), forwardPower = 8.0f, jumpPower = 10.0f },
        new JumpSetting{ maxVel = new Vector2(10, 20), forwardPower = 8.0f, jumpPower = 12.0f },
    };
    /// <summary>
    /// Raycast buffer of up to 16 entities, filled by the wander state on each execute.
    /// </summary>
    public Entity[] raycastEntities = new Entity[16];

    public Timer fireRate = new Timer(1);

    public override void BaseCreature_OnInit()
    {
        targetFactionID = 1;
        scriptedEntity.nearEntityRange = 0.01f;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = new Vector2(8, 20);

        scriptedEntity.accel.x = rand.NextDouble() > 0.5 ? CreatureData.maxSpeed : -CreatureData.maxSpeed;
        if (!gc.net.IsClient)
        {
            this.FSM.ChangeState(TorpedoPenguinWander.i);
        }
    }
    public override void BaseCreature_Update()
    {
        if (jumpSetting == null && MostHated == null )
        {
            if (!scriptedEntity.standing && scriptedEntity.vel.y > 2)
            {
                this.SetAnimation("TorpedoPenguinJump");
            }
            else if (scriptedEntity.vel.x != 0)
            {
                this.SetAnimation("TorpedoPenguinWalk");
            }
            else
            {
                this.SetAnimation("TorpedoPenguinIdle");
            }
        }

        if (gc.net.IsClient)
            return;

        if (scriptedEntity.standing || (jumpSetting != null && !jumpSetting.IsJumping()))
        {
            // Mathf.Sign returns 1 for zero, so a zero accel.x becomes +maxSpeed. Otherwise the
            // facing is kept and full speed is restored after a jump.
            scriptedEntity.accel.x = Mathf.Sign(scriptedEntity.accel.x) * this.CreatureData.maxSpeed;
            scriptedEntity.maxVel = new Vector2(5, 20);
        }

        if (jumpSetting != null && !jumpSetting.IsJumping())
            StopRocketJump();

        if (mostHated != null)
        {
            scriptedEntity.gravityFactor = 0.0f;
            scriptedEntity.accel = Vector2.zero;
            scriptedEntity.vel = Vector2.zero;
        }
        
    }

    public void StopRocketJump()
    {
        scriptedEntity.vel.y = 0.0f;
        this.SetAnimation("TorpedoPenguinJump");
        jumpSetting = null;
    }

    public override void BaseCreature_OnAnimationChange(string newAnimation)
    {
        // Gravity is off for any animation whose name ends in "Jump" and on otherwise, so
        // "TorpedoPenguinJumping" keeps gravity. A hated target forces gravity off regardless.
        scriptedEntity.gravityFactor = newAnimation.EndsWith("Jump") ? 0 : 1;

        if (mostHated != null)
        {
            scriptedEntity.gravityFactor = 0.0f;
        }
    }

    public void UseRocketPack( int jumpTypeIndex)
    {
        if (!scriptedEntity.standing)
            return;

        // A new jump is refused while airborne or while the current jump reports itself blocked.
        if (jumpSetting != null && jumpSetting.IsBlocked())
            return;

        jumpSetting = jumpSettings[jumpTypeIndex];
        jumpSettings[jumpTypeIndex].set(scriptedEntity);
        this.SetAnimation("TorpedoPenguinJumping");
    }

    
}
