/*
 * A ground creature that wanders and chases like the drone but never explodes. OnInit sets
 * physics, randomized speeds and a random heading, and off clients it starts SnailWander.
 * SnailWander and SnailAttack read and write its public timers and speed fields directly.
 */
using System;
using Lidgren.Network;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using XInputDotNetPure;

[Factory("Creatures", "Snail")]
public class Snail : BaseCreature
{

  

    public Timer jumpTimer = new Timer(1.5);
    public Timer jumpSoundCoolDown = new Timer(1.2);
    /// <summary>
    /// Length of the current wander stretch; changeWanderTime re-rolls it with Range(2, 15).
    /// </summary>
    public Timer wanderVariance = new Timer(3d);
    public Timer attackSound = new Timer(1.5);
    public TraceResult lastTrace;
    public float wallGrindTime;
    public float speedVariation;

    public float CHASE_SPEED;
    public float WANDER_SPEED;

    public bool lastDirection;

    public bool hasJumped;

    public Snail():base()
    {
    
    }

    
        public override void BaseCreature_OnInit()
    {
        targetFactionID = (int)Faction.Player;

        scriptedEntity.collides = Collides.Fixed;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = new Vector2(4f, 20f);
       
        // Falls back to 20 chase and 10 wander when getFloat returns false, then adds up to 5 and
        // 15 of per-snail jitter.
        if (!scriptedEntity.data.customData.getFloat("chaseSpeed", out CHASE_SPEED, CHASE_SPEED))
        {
            CHASE_SPEED = 20f;
        }

        if (!scriptedEntity.data.customData.getFloat("wanderSpeed", out WANDER_SPEED, WANDER_SPEED))
        {
            WANDER_SPEED = 10f;
        }

        WANDER_SPEED += (float)(BaseCreature.rand.NextDouble() * 5d);
        CHASE_SPEED += (float)(BaseCreature.rand.NextDouble() * 15d);

        scriptedEntity.accel.x = (BaseCreature.rand.NextDouble() > 0.5 ? -WANDER_SPEED : WANDER_SPEED);

        this.SetAnimation("entombed_snail_walking");

        if (!gc.net.IsClient)
        {
            FSM.ChangeState(SnailWander.i);
        }

    }


    public override void BaseCreature_OnCheck(Entity other)
    {
        // Touching a Player-faction entity only restarts the attack-sound cooldown, and only once
        // it has expired.
        if (other.factionID == (int)Faction.Player && attackSound.expired())
        {
            attackSound.reset();
        }
    }

    public override void BaseCreature_Update()
    {

        // After these two checks hasJumped equals !standing.
        if (!scriptedEntity.standing)
        {
            hasJumped = true;
        }

        if (scriptedEntity.standing && hasJumped)
        {
            hasJumped = false;
        }

     
        base.BaseCreature_Update();
    }

    public void forceJump(int jumpPower)
    {
        scriptedEntity.vel.y = -jumpPower;
    }

    /// <summary>
    /// Acts on the entity passed in; SnailWander passes the snail itself.
    /// </summary>
    public void changeWanderTime(Snail entity)
    {
        entity.wanderVariance.set(BaseCreature.rand.Range(2f,15f));
    }
}
