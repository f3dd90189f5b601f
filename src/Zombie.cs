/*
 * Creature script for a zombie that hunts players; its behaviour runs in FSM states (emerge,
 * wander, attack) that read and write its public fields. Init sets collision and gravity, then
 * reads chase and wander speeds from custom data and adds a random extra to each. When
 * gc.net.IsClient is false, it starts in ZombieEmerge. Each update tracks airborne frames to play
 * a landing sound and growls on a randomized timer before the base update runs.
 */
using Jurassic.Library;
using UnityEngine;

[Factory("Creatures", "Zombie")]
public class Zombie : BaseCreature
{
    /// <summary>
    /// Written by the states' collideTerrain and read in their doExecute to detect grinding against
    /// a wall.
    /// </summary>
    public TraceResult lastTrace;
    /// <summary>
    /// Time spent against a wall, compared with each state's MAX_WALL_TIME.
    /// </summary>
    public float wallGrindTime = 0;

    public Timer jumpTimer = new Timer(1.5);
    public Timer jumpSoundCoolDown = new Timer(1.2);
    public Timer attackSound = new Timer(1.5);
    public Timer footstepTimer = new Timer(0.594);
    public Timer landTimer = new Timer(0.5);
    public Timer emergeTimer = new Timer(0.8);
    public Timer growlTimer = new Timer(4);

    public float speedVariation = 0f;
    public float CHASE_SPEED = 0;
    public float WANDER_SPEED = 0;
    public bool lastDirection = false;
    public bool hasJumped = false;

    public override void BaseCreature_OnInit()
    {
        targetFactionID = (int)Faction.Player;

        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = CreatureData.maxVel;

        // Missing custom values fall back to a chase speed of 20 and a wander speed of 10.
        if (scriptedEntity.data.customData.getFloat("chase_speed", out CHASE_SPEED, CHASE_SPEED) == false)
        {
            CHASE_SPEED = 20;
        }

        if (scriptedEntity.data.customData.getFloat("wander_speed", out WANDER_SPEED, WANDER_SPEED) == false)
        {
            WANDER_SPEED = 10;
        }

        // Randomized per zombie: wander gains up to 5 and chase up to 15, e.g. the default chase
        // becomes 20 to just under 35.
        WANDER_SPEED += (float)(rand.NextDouble() * 5.0f);
        CHASE_SPEED += (float)(rand.NextDouble() * 15.0f);

        SetAnimation("Idle");
        // Paused so that ZombieEmerge can wait for the first standing frame before starting it.
        emergeTimer.pause();

        if (gc.net.IsClient == false)
        {
            FSM.ChangeState(ZombieEmerge.i);
        }
    }

    public override void BaseCreature_OnCheck(Entity other)
    {
        // Make a sound when we see the player
        if (other.factionID == (int)Faction.Player)
        {
            if (attackSound.expired())
            {
                attackSound.reset();
            }
        }
    }

    public override void BaseCreature_Update()
    {
        if (scriptedEntity.standing && footstepTimer.expired())
        {
            footstepTimer.reset();
        }

        if (scriptedEntity.standing == false)
        {
            // Any airborne frame arms the landing sound, which plays on the next standing frame
            // once landTimer has expired.
            hasJumped = true;
        }
        else if (scriptedEntity.standing && hasJumped && landTimer.expired()) // Make a sound when we land
        {
            landTimer.reset();
            PlaySound(((CreatureData)scriptedEntity.data).landSound, true);
            hasJumped = false;
        }

        if (growlTimer.expired())
        {
            PlaySound("sound/zombie_growl_a", true); // use default sound
            growlTimer.reset();
            growlTimer.randomize();
        }


        base.BaseCreature_Update();
    }

    public void forceJump(int jumpPower)
    {
        // Jumps use negative y velocity, as the states' jumps do.
        scriptedEntity.vel.y = -jumpPower;
    }
}
