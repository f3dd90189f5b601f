/*
 * Defines a flying creature that hunts the player faction and damages nearby aggro targets when it
 * dies. On init it sets collision, bounce and steering values and loads speed and daze tuning from
 * its custom data. Only a non-client instance starts the state machine, in the wander state.
 * KillMe runs its effect once per creature, and the server sends a Murdered event so clients run
 * it too. The Valfer state classes read the fields declared here: lastTrace, wallGrindTime,
 * dazedTimer and the speed ranges.
 */
using System;
using Lidgren.Network;
using UnityEngine;

[Factory("Creatures", "Valfer")]

public class Valfer : BaseCreature {

    public Timer applyEffectTimer = new Timer(4);
    public Vector2 dazedSpeedRange = Vector2.zero;
    public Vector2 pursuteSpeedRange = Vector2.zero;
    public String effectUsed = string.Empty;

    /// <summary>
    /// When this expires, Update starts the looping move sound, then resets and pauses the timer so
    /// the block does not fire again each frame.
    /// </summary>
    public Timer moveLoopDelay = new Timer(1);
    
    public Timer aggroListStore = new Timer(1);

    /// <summary>
    /// Stored by ValferAttack.collideTerrain and read in ValferAttack.doExecute to detect contact
    /// with a wall.
    /// </summary>
    public TraceResult lastTrace; 
    /// <summary>
    /// Seconds of wall contact while attacking; it is reset on entering attack and at 0.75 switches
    /// the creature to dazed.
    /// </summary>
    public float wallGrindTime;
    public Timer dazedTimer = new Timer(1.5);
    public float dazedTime;

    /// <summary>
    /// Radius in world units for both the blast indicator and the damage check.
    /// </summary>
    public int damageRange = 9;
    AggroTarget[] _arrayAggroTargets;

    bool killEffectDone = false;

    public override void BaseCreature_OnInit() {
        scriptedEntity.useNaviator = true;
        targetEntityTypeID = (int)EntityType.Player; 
        targetFactionID = (int)Faction.Player;
        scriptedEntity.mask = CollisionType.B;
        scriptedEntity.checkAgaints = CollisionType.Both;
        scriptedEntity.bounciness = 2;
        scriptedEntity.minBouceVelocity = 1;
        scriptedEntity.ignoreGravity = true;

        // Clients skip this, so only the server or a local game picks the initial state.
        if (gc.net.IsClient == false) FSM.ChangeState(ValferWander.i);

        CustomTangibleLoad();

        scriptedEntity.nav.mass = 5;
        // Set after the state change, so this speed replaces the one ValferWander.doEnter just
        // chose.
        scriptedEntity.nav.maxSpeed = 2;
    }



    public override void BaseCreature_Update() {
        if (moveLoopDelay.expired()) {
            moveLoopDelay.reset();
            moveLoopDelay.pause();
            PlayLoop("KZV_Move");
        }
    }

    public override void BaseCreature_OnMurdered(Entity murderer) {
        KillMe();
    }

    /// <summary>
    /// The first byte is the event type; any value other than Murdered is ignored.
    /// </summary>
    public override void BaseCreature_OnReceiveMessage(NetIncomingMessage msg) {
        ValferEvent type = (ValferEvent)msg.ReadByte();
        switch (type) {
            case ValferEvent.Murdered: KillMe();break;
        }
    }

    public void KillMe() {
        Valfer v = this;
        // Both the murder callback and the relayed network event reach KillMe, so this flag keeps
        // the blast and damage to one run.
        if (killEffectDone) return;
        killEffectDone = true;

        if (gc.net.IsServer) {
            NetOutgoingMessage m = gc.net.CreateMessage(0);
            m.Write((byte)ValferEvent.Murdered);
            SendMessage(m);
        }

        BlastIndicator.SetIndicator(damageRange, scriptedEntity.GetPosition().x, scriptedEntity.GetPosition().y, (EdgeDynamicWorld)scriptedEntity.currentWorld, 0);
 
        _arrayAggroTargets = v.GetAggroTargets();

        foreach (AggroTarget aggroTarget in _arrayAggroTargets) {
            if (aggroTarget.target == null) continue;
            // Strict comparison with damageRange 9: a target 8.9 units away is hit, one exactly 9
            // away is not.
            if (Vector2.Distance(aggroTarget.target.GetPosition(), scriptedEntity.GetPosition()) < damageRange) {
                // Only targets that resolve to an EoSEntity can take damage; others in range are
                // skipped.
                if (aggroTarget.target.GetEoSEntity() != null) {
                    EoSEntity e = (EoSEntity)aggroTarget.target;
                    e.receiveDamage(CreatureData.attackDamageType, CreatureData.attackDamage, scriptedEntity, DamageInfo.None);
                }
            }
        }
    }

    public void CustomTangibleLoad() {
        // Each lookup falls back to its default when the key is absent, e.g. DazedSpeedRange
        // becomes (4, 10) and DazeTime 1.5 seconds.
        CreatureData.customData.getVector2("DazedSpeedRange", out dazedSpeedRange, new Vector2(4, 10));
        CreatureData.customData.getFloat("DazeTime", out dazedTime, 1.5f);
        CreatureData.customData.getVector2("PursueSpeedRange", out pursuteSpeedRange, new Vector2(5, 9));
        CreatureData.customData.getString("EffectUsed", out effectUsed, "DefaultAbilityEffect");
    }
}
