/*
 * Penguin creature that moves only by rocket jumps chosen by the WhoopusPenguin FSM states. Init
 * sets faction, collision and gravity, picks a random facing, loads tuning from creature data and,
 * on non-clients only, starts in the wander-choice state. UseRocketPack turns one of three jump
 * tiers into a live JumpSetting applied to the body. The FSM treats a null jumpSetting as no jump
 * in progress, which StopRocketJump restores.
 */
using UnityEngine;
using LitJson;

[Factory("Creatures", "WhoopusPenguin")]
public class WhoopusPenguin : BaseCreature
{


    /// <summary>
    /// Three jump tiers, indexed by jumpSelection from short (0) to long (2). Each penguin rolls
    /// its own jitter here: Next(-2, 3) gives -2 to 2, and Next(-5, 5) gives -5 to 4 because the
    /// upper bound is exclusive.
    /// </summary>
    JumpSetting[] jumpSettings = new JumpSetting[3] {
                            new JumpSetting()
                            {
                                maxVel = new Vector2(10, 50),
                                forwardPower = 8 + rand.Next(-2,3),
                                jumpPower = 20 + rand.Next(-5,5)
                            },
                            new JumpSetting()
                            {
                                maxVel = new Vector2(10, 50),
                                forwardPower = 12 + rand.Next(-2,3),
                                jumpPower = 30 + rand.Next(-5,5)
                            },
                            new JumpSetting()
                            {
                                maxVel = new Vector2(13, 50),
                                forwardPower = 13 + rand.Next(-2,3),
                                jumpPower = 35 + rand.Next(-5,5)
                            }

                        };
    public JumpSetting jumpSetting;
    public int jumpSelection;
    public float directionSelect;
    public Timer wanderTimer = new Timer(1.8);
    public float wanderTimeSet = 1.8f;
    public int leaperSetting;
    public Timer jumpBuffer = new Timer(1.5);
    public Timer aoeBuffer = new Timer(1.5);

    public override void BaseCreature_OnInit()
    {
        targetFactionID = 2;
        scriptedEntity.factionID = 1;
        scriptedEntity.nearEntityRange = 0.01f; //Turn off naviation sensing for this creature
        scriptedEntity.mask = CollisionType.A; //Collide with terrain and entities
        scriptedEntity.checkAgaints = CollisionType.B;
        scriptedEntity.gravityFactor = 1;
        scriptedEntity.maxVel = new Vector2(8, 20);

        SetAnimation("idle");

        //direction check
        float direction;

        if (rand.NextDouble() > 0.5)
            direction = 1;
        else
            direction = -1;

        UpdateDirection(direction);

        faceMostHated = false;
        CustomTangibleLoad();

        if (!gc.net.IsClient)
            FSM.ChangeState(WhoopusPenguinWanderChoice.i);
        base.BaseCreature_OnInit();
    }

    public void StopRocketJump()
    {
        //cancel velocity
        scriptedEntity.maxVel = new Vector2(13, 20);
        jumpSetting = null;
    }

    public void UpdateDirection(float direction)
    {
        // Only exactly 1 flips the sprite; -1 or any other value leaves it unflipped.
        if (direction == 1)
        {
            scriptedEntity.currentAnim.flipX = true;
        }
        else
        {
            scriptedEntity.currentAnim.flipX = false;
        }
    }

    public void UseRocketPack(int jumpTypeIndex, float direction)
    {
        // A jump starts only from the ground, and not while the current JumpSetting reports itself
        // blocked.
        if (!scriptedEntity.standing) return;

        if (jumpSetting != null)
        {
            if (jumpSetting.IsBlocked()) return;
        }

        jumpSetting = new JumpSetting
        {
            maxVel = jumpSettings[jumpTypeIndex].maxVel,
            forwardPower = jumpSettings[jumpTypeIndex].forwardPower,
            jumpPower = jumpSettings[jumpTypeIndex].jumpPower
        };
        // A second jitter is added on top of the tier's rolled values. Tier 1 forward power is 12
        // with -2 to 2 at construction and another -2 to 2 here, so it ends between 8 and 16.
        jumpSetting.forwardPower += rand.Next(-2, 3);
        jumpSetting.jumpPower += rand.Next(-5, 5);
        jumpSetting.direction = direction;
        jumpSetting.set(scriptedEntity);
        SetAnimation("rocket");
        PlaySound("Sounds/NinjaPeng/Jump", true);
    }

    public override void BaseCreature_OnStandingStateChange(bool newStandingState)
    {
        if (newStandingState)//On Land Jump #(7)
            PlaySound("Sounds/NinjaPeng/Land", true);
    }
    public void CustomTangibleLoad()
    {
        // Missing keys fall back to 1.8 seconds and 0, matching the field defaults.
        this.CreatureData.customData.getFloat("wanderTimeSet", out wanderTimeSet, 1.8f);
        this.CreatureData.customData.getInt("leaperCD", out leaperSetting, 0);
    }
}
