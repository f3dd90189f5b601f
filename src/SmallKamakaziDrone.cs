/*
 * A suicide drone creature. OnInit configures physics and speeds and, off clients, starts it
 * wandering with SmallKamakaziBoom as the global state that triggers detonation. KillMe performs
 * the explosion: the server broadcasts a one-byte BlowUp event, and clients run the same KillMe
 * when that event arrives. hasFirstLanded and exploidTimeBuffer, set in BaseCreature_Update, gate
 * when Boom may detonate.
 */
using Lidgren.Network;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using XInputDotNetPure;

[Factory("Creatures", "SmallKamakaziDrone")]
public class SmallKamakaziDrone : BaseCreature
{
    public enum KamakaziEvent
    {
        BlowUp = 0
    }

    public Timer jumpTimer = new Timer(1.5);
    public Timer jumpSoundCoolDown = new Timer(1.2);
    public Timer attackSound = new Timer(1.5);
    public TraceResult lastTrace;
    public float wallGrindTime;
    public float speedVariation;

    public float CHASE_SPEED;
    public float WANDER_SPEED;

    public bool lastDirection;

    public bool hasJumped;

    public bool hasFirstLanded;

    /// <summary>
    /// Restarted on the first landing, and detonation checks wait until it expires. lifeTimer is
    /// replaced by a random Range(8, 12) value when Boom is entered.
    /// </summary>
    public Timer exploidTimeBuffer = new Timer(2d);
    public Timer lifeTimer = new Timer(8d);
    /// <summary>
    /// Blast radius; targets strictly closer are damaged, e.g. one 4.9 away is hit and one 5.0 away
    /// is not.
    /// </summary>
    public int damageRange = 5;

    public override void BaseCreature_OnInit()
    {
        targetFactionID = (int)Faction.Player;

        
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.gravityFactor = 1f;
        scriptedEntity.maxVel = new Vector2(8f, 20f);
       
        // When getFloat returns false, the hard default 20 for chase or 10 for wander is used.
        if (!scriptedEntity.data.customData.getFloat("chaseSpeed", out CHASE_SPEED, CHASE_SPEED))
        {
            CHASE_SPEED = 20f;
        }

        if (!scriptedEntity.data.customData.getFloat("wanderSpeed", out WANDER_SPEED, WANDER_SPEED))
        {
            WANDER_SPEED = 10f;
        }

        // Per-drone jitter of up to 5 for wander and up to 15 for chase, so with defaults wander
        // is 10–15 and chase 20–35.
        WANDER_SPEED += (float)(BaseCreature.rand.NextDouble() * 5d);
        CHASE_SPEED += (float)(BaseCreature.rand.NextDouble() * 15d);

        scriptedEntity.accel.x = (BaseCreature.rand.NextDouble() > 0.5 ? -WANDER_SPEED : WANDER_SPEED);

        this.SetAnimation("entombed_small_kamikaze_bot_sleeping");

        // Only the non-client side drives the FSM; clients learn of the explosion through
        // BaseCreature_OnReceiveMessage.
        if (!gc.net.IsClient)
        {
            FSM.ChangeState(SmallKamakaziDroneWander.i);
            FSM.SetGlobalState(SmallKamakaziBoom.i);
        }
    }

    public override void BaseCreature_OnReceiveMessage(NetIncomingMessage msg)
    {
        KamakaziEvent e = (KamakaziEvent)msg.ReadByte();

        switch (e)
        {
            case KamakaziEvent.BlowUp:
                KillMe();

            break;
        }
    }

    public override void BaseCreature_Update()
    {
        // just landed
        if (scriptedEntity.standing && !hasFirstLanded)
        {
            // The first ground contact switches animation and starts the detonation buffer;
            // hasFirstLanded keeps this to one time.
            SetAnimation("eb_explosiverobot_base");
            exploidTimeBuffer.reset();

            hasFirstLanded = true;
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

    public void KillMe()
    {
        PlaySound(CreatureData.deathSound, true);

        // Only the server broadcasts BlowUp, so a client running KillMe from the message does not
        // echo it back.
        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage((int)NetMessageType.ReceiveData);
            msg.Write((byte)KamakaziEvent.BlowUp);
            this.SendMessage(msg, false);
        }

        var aggros = GetAggroTargets();
        BlastIndicator.SetIndicator(damageRange, scriptedEntity.pos.x, scriptedEntity.pos.y, (EdgeDynamicWorld)scriptedEntity.currentWorld, 0);

        foreach (var entity in aggros)
        {
            // Entries without a target are skipped; damage goes only to Player-faction targets
            // inside damageRange.
            if (entity.target == null) continue;

            if (Vector2.Distance(entity.target.GetPosition(), scriptedEntity.GetPosition()) < damageRange && entity.target.GetFactionID() == (int)Faction.Player )
            {
                // A placeable UID other than -1 marks a placeable. It takes contact placeable
                // damage only if it is targetable, belongs to targetFactionID and that damage is
                // non-zero; otherwise an EoSEntity takes attack damage.
                if (entity.target.GetPlaceableUID() != -1)
                {
                    if (entity.target.IsTargetable() && entity.target.GetFactionID() == targetFactionID && CreatureData.contactPlaceableDamage != 0)
                    {
                        Placeable target = (Placeable)(entity.target);
                        target.receiveDamage(CreatureData.contactPlaceableDamageType, CreatureData.contactPlaceableDamage, scriptedEntity, true);
                    }
                }
                else if (entity.target.GetEoSEntity() != null)
                {
                    EoSEntity target = (EoSEntity)(entity.target);

                    target.receiveDamage(CreatureData.attackDamageType, CreatureData.attackDamage, scriptedEntity, DamageInfo.None, true);
                }
            }
            
        }
        scriptedEntity.kill();
    }
}
