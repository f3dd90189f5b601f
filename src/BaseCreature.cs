/*
 * Drives a scripted creature. It reads its tuning from CreatureData in init, forwards engine
 * events first to an FSM and then to virtual BaseCreature_* hooks, and keeps a twelve-slot hate
 * table that each aggro tick decays, rescans and reduces to one mostHated target. It also pulls
 * the creature back to its spawn point, applies contact damage, and tracks positional sounds and a
 * light. The server is authoritative: most logic returns early when gc.net.IsClient is true, and
 * server-side sound, light, projectile, gib and flag calls broadcast a message instead of acting
 * locally. Messages carry a leading type byte that OnReceiveMessage uses to route them. init must
 * run before update, because fsm, creatureData and leashTimer are assigned there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central Creature entity, on which all creature types should be built. Provides navigation, movement, stats, effect and animation handling.
/// </summary>
public class BaseCreature : ScriptedEntityBehaviour, IAgent<BaseCreature>, IPawnMaster {

    #region Fields

    /// <summary>
    /// Static, so one generator is shared by every creature; DoTileDamage uses it for a coin-flip
    /// argument.
    /// </summary>
    public static System.Random rand = new System.Random();

    /// <summary>
    /// Built in murdered from the "dead" animation, if the creature has one, and added to the
    /// world's sprite effects after the gibs.
    /// </summary>
    protected AnimationEffect deathEffect;

    /// <summary>
    /// Matched against an entity's entityTypeID for contact damage, for damage and drain hate when
    /// targetFactionID is zero, and in the near-entity filter. When both this and targetFactionID
    /// are zero, auto-aggro never runs.
    /// </summary>
    protected ushort targetEntityTypeID;

    /// <summary>
    /// When non-zero, faction decides who gets hate from damage and drain, and it enables the
    /// placeable scan; placeables of this faction also take contact damage.
    /// </summary>
    protected ushort targetFactionID;

    /// <summary>
    /// Overwritten from creatureData in init. Distance tests compare squared distances against
    /// aggroRange * aggroRange, and zero turns the aggro tick off.
    /// </summary>
    public float aggroRange;

    /// <summary>
    /// Inverts the velocity-based facing in update; it has no effect while a most-hated target is
    /// steering the facing.
    /// </summary>
    public bool HACK_FLIPPED = false;

    /// <summary>
    /// On the server this is picked from targets on each aggro tick. On clients it is set from the
    /// uniqueID carried in OnReceiveUpdate.
    /// </summary>
    protected IAggroTarget mostHated;

    // contains runtime customized data for this creature
    private CreatureData creatureData;

    /// <summary>
	/// Hold the initial spawn position. Used to determing how far we've strayed
	/// </summary>
    public Vector2 spawnPosition;

    /// <summary>
    /// Created in init; each event goes to it through SendMessage with DontRequireReceiver before
    /// the matching virtual hook runs.
    /// </summary>
    private FSM<BaseCreature> fsm;

    /// <summary>
    /// Rolled once in init; used for each contact hit that check applies.
    /// </summary>
    public int selectedContactDamage;

    /// <summary>
    /// Becomes healthDamageAmount for every projectile fired through FireProjectile.
    /// </summary>
    public int selectedAttackDamage;

    public int threatLevel;

    /// <summary>
    /// Interval handed to aggroUpdateTimer.set at the end of each aggro tick.
    /// </summary>
    protected float aggroUpdateRate = 1.0f;

    /// <summary>
    /// Gates the decay pass and the near-entity and placeable scans in update; it is re-armed only
    /// after a tick actually runs.
    /// </summary>
    protected Timer aggroUpdateTimer = new Timer(0);

    // amount of hate generated when nearby a potential target during update function check
    public float nearHate = 0.2f;

    /// <summary>
    /// Added once per qualifying tile in the placeable scan, so it only applies when
    /// targetFactionID is non-zero.
    /// </summary>
    protected float nearPlaceableHate = 0.05f;

    /// <summary>
    /// Added in receiveDamage to the source (or the projectile's owner) when it matches the target
    /// faction or type.
    /// </summary>
    protected float damagedHate = 0.30f;

    /// <summary>
    /// Added in drainEnergy under the same faction-or-type rule as damagedHate.
    /// </summary>
    protected float drainEnergyHate = 0.30f;

    // minimum amount of hate before targeting is dropped
    protected float minHateRatio = 0.05f;

    // amount of hate dropped every check
    protected float hateDecay = 0.05f;

    /// <summary>
    /// Fixed twelve slots; each slot's hate is clamped to 0..1 by AddHate and by the decay pass.
    /// When every slot holds a stronger entry, new hate is dropped.
    /// </summary>
    protected AggroTarget[] targets = new AggroTarget[12];

    public string MyName = string.Empty;

    public CreatureDetail MyCreatureDetail = CreatureDetail.NONE;

    /// <summary>
    /// Rebuilt on each aggro tick while targetFactionID is non-zero. Entries are added before the
    /// null check, so tiles without a home placeable add null entries.
    /// </summary>
    public List<Placeable> nearPlaceables = new List<Placeable>();

    /// <summary>
    /// On the server, subject updates are sent each time this expires, rather than every frame.
    /// </summary>
    private Timer networkUpdateTick = new Timer(0.05f);

    /// <summary>
    /// One timer shared by all touching entities, so within each 0.25 window only the first
    /// matching contact processed deals damage or drain.
    /// </summary>
    private Timer contactDamageTimer = new Timer(0.25f);

    /// <summary>
    /// Paces the placeable and tile contact damage in update to once per expiry.
    /// </summary>
    private Timer contactOtherDamageTimer = new Timer(0.25f);

    public bool enableDamageTiles = true;

    public bool enableDamagePlaceables = true;

    public bool faceVelocity = true;

    /// <summary>
    /// Gates all facing changes in update, the velocity-based branch included.
    /// </summary>
    public bool faceMostHated = true;

    /// <summary>
    /// The current alert or confused indicator; a new one marks this as done so only one shows at a
    /// time.
    /// </summary>
    private AnimationEffect lastAggroEffect = null;

    // you can use this to move the aggro !'s up or down in tile units
    public Vector2 aggroIndicatorOffset = Vector2.zero;

    /// <summary>
    /// One-shot sounds that update moves to the creature's position. Additions are queued through
    /// ThreadEvents.Main, which is why every access takes a lock.
    /// </summary>
    private LinkedList<SoundInstance> activeSounds = new LinkedList<SoundInstance>();

    /// <summary>
    /// Keyed by SoundData.uniqueID, so each sound id can have at most one running loop per
    /// creature.
    /// </summary>
    private Dictionary<uint,SoundInstance> activeLoops = new Dictionary<uint, SoundInstance>();

    // animations list with id mappings (so that animations can be set by id which will be synced accross all clients for anim replication)
    private int currentAnimationIndex = 0;

    // used to prevent impact sound spam every attack, which this monster can do when really small
    private Timer soundBlockTimer = new Timer(0.2f);

    /// <summary>
    /// While not expired, the whole aggro tick is skipped. ClearHate with a positive delay starts
    /// it, and receiveDamage ends it at once.
    /// </summary>
    private Timer hateBlockTimer = new Timer(0f);

    /// <summary>
    /// Created on the first SetLight call; update moves it to the creature's position every frame.
    /// </summary>
    private DynamicPointLight light;

    /// <summary>
    /// Lists scriptedEntity.anims.Values in order; its index is what OnCreateUpdate sends as a
    /// single byte and what SetAnimation(int) looks up.
    /// </summary>
    private List<Animation> animationsByIndex;

    /// <summary>
    /// Built with this creature as its IPawnMaster, so pawn events arrive through the OnPawn*
    /// methods.
    /// </summary>
    private PawnManager pawnManager;

    /// <summary>
    /// Stays true until the first update in which the entity is standing; at that point
    /// spawnPosition moves to that spot. Leashing for gravity-bound creatures waits on this.
    /// </summary>
    private bool needStanding = true;

    /// <summary>
	/// Do not do standing based movement limtiations while leashing back to my position 
	/// </summary>
    private bool leashing = false;

    /// <summary>
    /// Standing state from the previous update, used to detect a change.
    /// </summary>
    private bool wasStanding = false;

    /// <summary>
    /// Its duration comes from creatureData.leashTime; while it runs, update re-applies Leash every
    /// frame.
    /// </summary>
    private Timer leashTimer;


    public enum CreatureDetail {
        DOCILE,
        PREDITOR,
        PRAY,
        PARASITE,
        NONE,
    }

    public CreatureData CreatureData {
        get { return creatureData; }
    }

    public IAggroTarget MostHated {
        get { return mostHated; }
    }

    public ushort TargetEntityTypeID {
        get { return targetEntityTypeID; }
    }

    public FSM<BaseCreature> FSM {
        get { return fsm; }
    }

    public PawnManager PawnManager {
        get { return pawnManager; }
    }
    #endregion

    #region Monobehaviour Events
    /// <summary>
    /// Data is copied out of creatureData before base.init. spawnPosition is taken after base.init
    /// and may be moved again by update once the creature first stands.
    /// </summary>
    public override void init() {
        // copy over the anim mappings so that I can use an index into them
        animationsByIndex = new List<Animation>(scriptedEntity.anims.Values);

        pawnManager = new PawnManager(this);

        scriptedEntity.entityTypeID = (ushort)EntityType.Creature;

        // fetch listener component and add local methods
        creatureData = (CreatureData)scriptedEntity.data;

        // setup the fsm component, used to configure assignment configuration
        fsm = new FSM<BaseCreature>(this);

        // leashTime is read here, so editing creatureData afterwards does not change this timer.
        leashTimer = new Timer(creatureData.leashTime);

        nearHate = creatureData.nearHate;

        damagedHate = creatureData.damagedHate;

        drainEnergyHate = creatureData.drainEnergyHate;

        minHateRatio = creatureData.minHateRatio;

        hateDecay = creatureData.hateDecay;

        nearPlaceableHate = creatureData.nearPlaceableHate;

        aggroRange = creatureData.aggroRange;

        scriptedEntity.nearEntityRange = creatureData.aggroRange;

        // A non-zero max picks a random value from scriptedEntity.random.Range. For example,
        // contactDamage 5 with max 10 rolls between 5 and 10, while max 0 keeps exactly 5.
        if (creatureData.contactDamageRangeMax != 0) {
            selectedContactDamage = scriptedEntity.random.Range(creatureData.contactDamage, creatureData.contactDamageRangeMax);
        } else {
            selectedContactDamage = creatureData.contactDamage;
        }

        if (creatureData.attackDamageRangeMax != 0) {
            selectedAttackDamage = scriptedEntity.random.Range(creatureData.attackDamage, creatureData.attackDamageRangeMax);
        } else {
            selectedAttackDamage = creatureData.attackDamage;
        }

        // A zero maxVel leaves the entity's own maxVel unchanged.
        if (creatureData.maxVel != Vector2.zero) {
            scriptedEntity.maxVel = creatureData.maxVel;
        }

        base.init();

        spawnPosition = scriptedEntity.pos;

        BaseCreature_OnInit();

        // recache the animations again in case a monster changes sheets at load
        animationsByIndex = new List<Animation>(scriptedEntity.anims.Values);
        // PlayLoop returns at once on clients, so only the server starts this loop and broadcasts
        // it.
        if (creatureData.moveLoopSound != string.Empty) {
            PlayLoop(creatureData.moveLoopSound);
        }
    }
    #region Leash
    /// <summary>
    /// The FSM receives the unnormalized home direction plus the home position; the hook is called
    /// with the same values.
    /// </summary>
    private void Leash() {
        fsm.SendMessage("OnLeashed", SendMessageOptions.DontRequireReceiver, spawnPosition - scriptedEntity.pos, spawnPosition);
        BaseCreature_OnLeashed(spawnPosition - scriptedEntity.pos, spawnPosition);
    }

    public virtual void BaseCreature_OnLeashed(Vector2 homeDirection, Vector2 homePosition) {
        // Points both the entity and the navigator at the spawn point at speed 20. For example, a
        // spawn 10 units to the left gives velocity (-20, 0).
        scriptedEntity.vel = (spawnPosition - scriptedEntity.pos).normalized * 20f;
        scriptedEntity.nav.velocity = (spawnPosition - scriptedEntity.pos).normalized * 20f;

        if (creatureData.leashHeal) {
            scriptedEntity.health = scriptedEntity.maxHealth;
        }
    }
    #endregion Leash

    public virtual void BaseCreature_OnInit() { }

    #region Movement orders
    public override void OnSteeringEvent(SteeringEvent evt) {
        fsm.SendMessage(nameof(OnSteeringEvent), SendMessageOptions.DontRequireReceiver, evt);
        BaseCreature_OnSteeringEvent(evt);
    }

    public virtual void BaseCreature_OnSteeringEvent(SteeringEvent evt) { }

    /// <summary>
    /// This won't do any good if setsteeringconfig is not called AFTER this is set
    /// </summary>
    public SteeringConfiguration SetSteeringConfig(string steeringDataGUID) {
        // Returns null without touching the navigator when the entity does not use it or the
        // SteeringData id is not in the database.
        if (!scriptedEntity.useNaviator) {
            return null;
        }

        SteeringData data = EGame.i.getDatabase().getTangible<SteeringData>(steeringDataGUID);
        if (data == null)
            return null;

        var config = new SteeringConfiguration(data);
        scriptedEntity.nav.SetConfiguration(config);
        return config;
    }
    #endregion

    #region Networking
    /// <summary>
    /// The leading 0 byte routes the payload to BaseCreature_OnReceiveMessage on the receiver; the
    /// one extra byte in the size covers it.
    /// </summary>
    public void SendMessage(Lidgren.Network.NetOutgoingMessage msg, bool replicated = false) {
        var omsg = gc.net.CreateMessage(msg.LengthBytes + 1);
        omsg.Write((byte)0); // custom message
        omsg.Write(msg);
        scriptedEntity.SendMessage(omsg, replicated);
    }

    /// <summary>
    /// Same wrapping as SendMessage, except the leading byte is a non-zero BaseCreatureMessage
    /// value, so the receiver goes to OnReceiveMessageInternal.
    /// </summary>
    void SendMessageInternal(Lidgren.Network.NetOutgoingMessage msg, BaseCreatureMessage msgType, bool replicated) {
        var omsg = gc.net.CreateMessage(msg.LengthBytes + 1);
        omsg.Write((byte)msgType);
        omsg.Write(msg);
        scriptedEntity.SendMessage(omsg, replicated);
    }

    /// <summary>
    /// Each case must read exactly what its sender wrote, in the same order, or the rest of the
    /// message is read out of step.
    /// </summary>
    void OnReceiveMessageInternal(BaseCreatureMessage msgType, Lidgren.Network.NetIncomingMessage msg) {
        switch (msgType) {
            case BaseCreatureMessage.Projectile:
                FireProjectileReceived(msg);
                break;
            case BaseCreatureMessage.LightControl:
                // C# evaluates arguments left to right, so the first float is brightness and the
                // second is radius, matching SetLight's write order.
                SetLight(msg.ReadFloat(), msg.ReadFloat());
                break;
            case BaseCreatureMessage.PlaySound:
                // The addToActive flag is not part of the PlaySound message, so receivers always
                // track the sound and move it with the creature.
                PlaySound(msg.ReadUInt32(), true);
                break;
            case BaseCreatureMessage.PlayLoop:
                PlayLoop(msg.ReadUInt32());
                break;
            case BaseCreatureMessage.StopLoop:
                StopLoop(msg.ReadUInt32());
                break;
            case BaseCreatureMessage.MakeGibs:
                MakeGibs();
                break;
            case BaseCreatureMessage.SetFlag:
                SetFlag(msg.ReadString(), msg.ReadBoolean());
                // Matches the WritePadBits that SetFlag writes after the boolean.
                msg.ReadPadBits();
                break;
            default:
                break;
        }
    }

    #endregion
    public override void OnActivated(PlayerEntity activator) {
        base.OnActivated(activator);
        fsm.SendMessage(nameof(OnActivated), SendMessageOptions.DontRequireReceiver, activator);
        BaseCreature_OnActivated(activator);
    }
    protected virtual void BaseCreature_OnActivated(PlayerEntity activator) { }
    public override void OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg) {
        base.OnReceiveMessage(msg);

        // A type byte of 0 comes from the public SendMessage; any other value comes from
        // SendMessageInternal.
        BaseCreatureMessage msgType = (BaseCreatureMessage)msg.ReadByte();
        if (msgType == 0)
            BaseCreature_OnReceiveMessage(msg);
        else
            OnReceiveMessageInternal(msgType, msg);
    }
    public virtual void BaseCreature_OnReceiveMessage(Lidgren.Network.NetIncomingMessage msg) { }
    public override void OnReceiveAdd(Lidgren.Network.NetIncomingMessage msg) {
        // The hook reads from msg before base.OnReceiveAdd does.
        BaseCreature_OnReceivedAdd(msg);
        base.OnReceiveAdd(msg);
    }
    public virtual void BaseCreature_OnReceivedAdd(Lidgren.Network.NetIncomingMessage msg) { }

    #region raid command

    public override void OnRaidCommand(Raid raid, RaidState evt) {
        base.OnRaidCommand(raid, evt);
        fsm.SendMessage(nameof(OnRaidCommand), SendMessageOptions.DontRequireReceiver, raid, evt);
        BaseCreature_OnRaidCommand(raid, evt);
    }

    public virtual void BaseCreature_OnRaidCommand(Raid raid, RaidState evt) { }

    #endregion

    /// <summary>
    /// Called when two entities collide [bounding box out bounding box]
    /// </summary>
    /// <param name="other">The entity that we have collided into.</param>
    public override void check(Entity other) {
        // The FSM sees every collision, even those that end early below.
        fsm.SendMessage(nameof(check), SendMessageOptions.DontRequireReceiver, other);
        base.check(other);

        EoSEntity eos = other as EoSEntity;
        if (eos == null) {
            return;
        }

        // Creatures with neither contact damage nor contact drain skip the rest, but the
        // BaseCreature_OnCheck hook is skipped as well.
        if (CreatureData.contactDamage == 0 && CreatureData.contactDrain == 0) {
            return;
        }



        if (targetEntityTypeID == other.entityTypeID || targetFactionID == other.factionID) {
            // Applied only off the client. The timer is reset even when only drain was applied.
            if (contactDamageTimer.expired() && !gc.net.IsClient) {
                if (selectedContactDamage != 0) {
                    // The cast makes players use PlayerEntity's own receiveDamage overload.
                    if (eos.entityTypeID == (ushort)EntityType.Player) {
                        ((PlayerEntity)eos).receiveDamage(CreatureData.contactDamageType, selectedContactDamage, scriptedEntity, DamageInfo.None, true);
                    } else {
                        eos.receiveDamage(CreatureData.contactDamageType, selectedContactDamage, scriptedEntity, DamageInfo.None, true);
                    }
                }

                if (CreatureData.contactDrain != 0) {
                    eos.drainEnergy(CreatureData.contactDrain, scriptedEntity);
                }


                contactDamageTimer.reset();
            }
        }

        BaseCreature_OnCheck(other);
    }

    public virtual void BaseCreature_OnCheck(Entity other) { }

    public override void collideTerrain(TraceResult trace) {
        fsm.SendMessage(nameof(collideTerrain), SendMessageOptions.DontRequireReceiver, trace);
        base.collideTerrain(trace);
        if (scriptedEntity.useNaviator) {
            // Mirrors the wander target so steering turns away from the terrain it hit.
            scriptedEntity.nav.steering.wanderTarget = -scriptedEntity.nav.steering.wanderTarget;
        }
        BaseCreature_OnCollideTerrain(trace);
    }

    public virtual void BaseCreature_OnCollideTerrain(TraceResult trace) { }

    public override void collideWith(Entity other, bool xAxis) {
        fsm.SendMessage(nameof(collideWith), SendMessageOptions.DontRequireReceiver, other, xAxis);
        base.collideWith(other, xAxis);

        BaseCreature_CollideWith(other, xAxis);
    }

    /// <summary>
	///  what to do when you collideWith something that isn't terrain
	/// </summary>
	/// <param name="other">the entity i collided with</param>
    public virtual void BaseCreature_CollideWith(Entity other, bool xAxis) { }
    #endregion // Monobehaviour Events

    public AggroTarget[] GetAggroTargets() {
        // Returns the live array rather than a copy, so callers see and can change the same slots.
        return targets;
    }

    #region Sound

    /// <summary>
	/// stops can from client or server, as long as you used playloop(), on any client it wlil work.
	/// </summary>
	/// <param name="soundGUID">Sound GUI.</param>
    public void StopLoop(string soundGUID) {
        SoundData soundData = EGame.i.getDatabase().getTangible<SoundData>(soundGUID);
        if (soundData == null) {
            Debug.LogError("SOUND NOT FOUND : " + soundGUID + " on " + creatureData.guid);
            return;
        }

        StopLoop(soundData);
    }

    public void StopLoop(uint soundUUID) {
        StopLoop(EGame.i.getDatabase().getTangible<SoundData>(soundUUID));
    }

    /// <summary>
    /// On the server the stop is broadcast and nothing is stopped locally. Elsewhere the loop is
    /// stopped and unregistered on the main thread, and a missing id does nothing.
    /// </summary>
    public void StopLoop(SoundData soundData) {
        if (soundData == null)
            return;

        if (scriptedEntity._killed) {
            return;
        }

        if (gc.net.IsServer) {
            Lidgren.Network.NetOutgoingMessage om = gc.net.CreateMessage(2); // we have to have a min size
            om.Write(soundData.uniqueID);
            SendMessageInternal(om, BaseCreatureMessage.StopLoop, false);
            return;
        }

        // do child thread check again
        ThreadEvents.Main(() => {
            lock (activeLoops) {
                if (activeLoops.ContainsKey(soundData.uniqueID) == false)
                    return;

                activeLoops[soundData.uniqueID].Stop();
                activeLoops.Remove(soundData.uniqueID);
            }
        }, null);
    }

    /// <summary>
    /// Stops the local loop directly with no broadcast; it returns on clients.
    /// </summary>
    public void DoStopLoop(string soundGUID) {
        if (gc.net.IsClient)
            return;
        var soundData = EGame.i.getDatabase().getTangible<SoundData>(soundGUID);

        ThreadEvents.Main(() => {
            lock (activeLoops) {
                if (activeLoops.ContainsKey(soundData.uniqueID) == false)
                    return;

                activeLoops[soundData.uniqueID].Stop();
                activeLoops.Remove(soundData.uniqueID);
            }
        }, null);
    }

    // only server side calls this ever
    public SoundInstance PlayLoop(string soundGUID) {

        // Null on clients. The server path broadcasts and also returns null.
        if (gc.net.IsClient)
            return null;

        SoundData soundData = EGame.i.getDatabase().getTangible<SoundData>(soundGUID);
        if (soundData == null) {
            Debug.LogError("SOUND NOT FOUND : " + soundGUID + " on " + creatureData.guid);
            return null;
        }

        return PlayLoop(soundData);
    }

    // only server side calls this ever
    public SoundInstance PlayLoop(uint soundUUID) {
        return PlayLoop(EGame.i.getDatabase().getTangible<SoundData>(soundUUID));
    }

    // only server side calls this ever
    public SoundInstance PlayLoop(SoundData soundData) {
        if (soundData == null)
            return null;

        if (scriptedEntity._killed) {
            return null;
        }

        if (activeLoops.ContainsKey(soundData.uniqueID)) {
            return null;
        }

        if (gc.net.IsServer) {
            Lidgren.Network.NetOutgoingMessage om = gc.net.CreateMessage(2); // we have to have a min size
            om.Write(soundData.uniqueID);
            SendMessageInternal(om, BaseCreatureMessage.PlayLoop, false);
            return null;
        }

        // dont add sounds for off-working players
        if (EGame.i.currentWorld != scriptedEntity.currentWorld) {
            return null;
        }

        // Registration is queued to the main thread, so activeLoops may not show this loop right
        // after the call.
        var loop = gc.system.sound.Play(soundData, true);
        loop.loop = true;
        ThreadEvents.Main(() => {
            lock (activeLoops) {
                activeLoops.Add(soundData.uniqueID, loop);
            }
        }, null);

        return loop;
    }

    /// <summary>
    /// Plays the loop locally with no broadcast. If the id is already registered when the
    /// main-thread action runs, the new instance is stopped and an error is logged.
    /// </summary>
    public SoundInstance DoLoop(string soundGUID) {
        if (EGame.i.currentWorld != scriptedEntity.currentWorld) {
            return null;
        }

        if (scriptedEntity._killed) {
            return null;
        }

        SoundData soundData = EGame.i.getDatabase().getTangible<SoundData>(soundGUID);

        var loop = gc.system.sound.Play(soundData, true);
        loop.loop = true;

        ThreadEvents.Main(() => {
            lock (activeLoops) {
                if (activeLoops.ContainsKey(soundData.uniqueID)) {
                    Debug.LogError(creatureData.guid + " already contains sound guid + " + soundData.guid);
                    loop.Stop();
                    return;
                }
                activeLoops.Add(soundData.uniqueID, loop);
            }
        }, null);

        return loop;
    }

    public SoundInstance PlaySound(uint uuid, bool addToActive = true) {
        return PlaySound(EGame.i.getDatabase().getTangible<SoundData>(uuid), addToActive);
    }

    /// <summary>
    /// Null on clients. Missing ids are logged with the creature's guid.
    /// </summary>
    public SoundInstance PlaySound(string soundGUID, bool addToActive = true) {
        if (gc.net.IsClient) {
            return null;
        }

        SoundData soundData = EGame.i.getDatabase().getTangible<SoundData>(soundGUID);
        if (soundData == null) {
            Debug.LogError("SOUND NOT FOUND : " + soundGUID + " on " + creatureData.guid);
            return null;
        }

        return PlaySound(soundData, addToActive);
    }

    /// <summary>
    /// On the server only the uniqueID is broadcast, so addToActive does not travel; elsewhere the
    /// sound plays locally through DoSound.
    /// </summary>
    public SoundInstance PlaySound(SoundData soundData, bool addToActive = true) {
        if (scriptedEntity._killed) {
            return null;
        }

        if (gc.net.IsServer) {
            Lidgren.Network.NetOutgoingMessage om = gc.net.CreateMessage(2); // we have to have a min size
            om.Write(soundData.uniqueID);
            SendMessageInternal(om, BaseCreatureMessage.PlaySound, false);
            return null;
        }

        return DoSound(soundData, addToActive);
    }

    /// <summary>
    /// Plays positionally at the creature's current position, and only when the creature is in the
    /// current world. The instance is queued into activeSounds so update keeps moving it.
    /// </summary>
    public SoundInstance DoSound(string soundGUID, bool addToActive = true) {
        if (EGame.i.currentWorld != scriptedEntity.currentWorld) {
            return null;
        }

        SoundData soundData = EGame.i.getDatabase().getTangible<SoundData>(soundGUID);
        if (soundData == null) {
            Debug.LogError("SOUND NOT FOUND : " + soundGUID + " on " + creatureData.guid);
            return null;
        }

        SoundInstance instance = gc.system.sound.Play(soundData, scriptedEntity.pos);

        if (scriptedEntity._killed) {
            return null;
        }

        ThreadEvents.Main(() => {
            lock (activeSounds) {
                activeSounds.AddLast(instance);
            }
        }, null);

        return instance;
    }

    /// <summary>
    /// When addToActive is false, the sound stays where it started and is not stopped by onKill.
    /// </summary>
    public SoundInstance DoSound(SoundData soundData, bool addToActive = true) {
        if (soundData == null) {
            return null;
        }

        if (EGame.i.currentWorld != scriptedEntity.currentWorld) {
            return null;
        }

        SoundInstance instance = gc.system.sound.Play(soundData, scriptedEntity.pos);

        if (addToActive) {
            ThreadEvents.Main(() => {
                lock (activeLoops) {
                    activeSounds.AddLast(instance);
                }
            }, null);
        }

        return instance;
    }



    /// <summary>
    /// Receivers call this from the LightControl message; there gc.net.IsServer is false, so the
    /// change is not broadcast again.
    /// </summary>
    public void SetLight(float brightness, float radius) {
        if (light == null)
            light = scriptedEntity.EOSWorld.nLighting.CreatePointLight(scriptedEntity.pos, radius, brightness);
        else {
            light.brightness = brightness;
            light.radius = radius;
        }

        if (gc.net.IsServer) {
            Lidgren.Network.NetOutgoingMessage om = gc.net.CreateMessage(2);
            om.Write(brightness);
            om.Write(radius);
            SendMessageInternal(om, BaseCreatureMessage.LightControl, false);
        }
    }
    #endregion

    #region Animation

    /// <summary>
    /// A reverse lookup by reference; the name stays empty if the animation is not in anims, and
    /// the last matching key wins. update calls this every frame, not just when the frame changes.
    /// </summary>
    private void OnAnimationFrame(Animation anim, int frameIndex, int loopCount) {
        string animationName = string.Empty;
        foreach (var a in scriptedEntity.anims) {
            if (a.Value == anim) {
                animationName = a.Key;
            }
        }

        fsm.SendMessage(nameof(OnAnimationFrame), SendMessageOptions.DontRequireReceiver, animationName, frameIndex, loopCount);

        BaseCreature_OnAnimationFrame(animationName, frameIndex, loopCount);
    }

    public virtual void BaseCreature_OnAnimationFrame(string animationName, int frameIndex, int loopCount) { }

    #endregion

    #region Hate methods
    /// <summary>
    /// Empties every slot and reports old target to null only if there was one; no confused
    /// indicator is shown. A positive hateDelay pauses the aggro tick for that long.
    /// </summary>
    public void ClearHate(double hateDelay = 0) {
        for (int i = 0; i < targets.Length; ++i) {
            targets[i].hate = 0f;
            targets[i].target = null;
        }
        if (mostHated != null)
            OnHateChange(mostHated, null);
        mostHated = null;
        if (hateDelay > 0)
            hateBlockTimer.set(hateDelay);
    }

    /// <summary>
    /// OnHateChange gets the new target as both arguments. The next aggro tick can still replace it
    /// with the top slot in targets.
    /// </summary>
    public void SetMostHated(IAggroTarget newHated) {
        mostHated = newHated;
        if (mostHated != null)
            OnHateChange(mostHated, mostHated);
    }
    #endregion // HateStuff
    public override void update() {
        // important to do this first, before anything that might cause you to return early
        float sqrSpawnDist = (scriptedEntity.pos - spawnPosition).sqrMagnitude;

        if (scriptedEntity.currentAnim != null) {
            if (faceMostHated) {
                if (MostHated != null) {
                    // For example, a creature at x 5 and a target at x 8 give Sign(-3) = -1, so
                    // flipX becomes true; a target to the left gives false.
                    float facingMult = Mathf.Sign(scriptedEntity.pos.x - MostHated.GetPosition().x);
                    scriptedEntity.currentAnim.flipX = facingMult < 0;
                }
                else if (scriptedEntity.vel.x != 0) {
                    // With no target, positive x velocity sets flipX true, unless HACK_FLIPPED
                    // inverts it. Zero x velocity keeps the last facing.
                    if (!HACK_FLIPPED)
                        scriptedEntity.currentAnim.flipX = scriptedEntity.vel.x > 0;
                    else
                        scriptedEntity.currentAnim.flipX = !(scriptedEntity.vel.x > 0);
                }
            }

            OnAnimationFrame(scriptedEntity.currentAnim, scriptedEntity.currentAnim.frame, scriptedEntity.currentAnim.loopCount);
        }

        // update ongoing sounds
        lock (activeSounds) {
            // Each sound is moved before its stopped or done check; the next node is taken before
            // a removal so the walk can continue.
            var it = activeSounds.First;
            while (it != null) {
                it.Value.Position = scriptedEntity.pos;
                if (it.Value.stopped || it.Value.done) {
                    var toDelete = it;
                    it = it.Next;
                    activeSounds.Remove(toDelete);
                }
                else {
                    it = it.Next;
                }
            }
        }

        lock (activeLoops) {
            if (activeLoops.Count > 0) {
                foreach (var ent in activeLoops.Values) {
                    ent.Position = scriptedEntity.pos;
                }
            }
        }

        if (light != null)
            light.Position = scriptedEntity.pos;

        BaseCreature_Update();

        // Fires on either edge of standing, that is landing or leaving the ground, before
        // wasStanding is updated.
        if ((wasStanding && scriptedEntity.standing == false) || ((wasStanding == false && scriptedEntity.standing == true))) {
            OnStandingStateChange(scriptedEntity.standing);
        }
        wasStanding = scriptedEntity.standing;

        if (needStanding) {
            if (scriptedEntity.standing) {
                spawnPosition = scriptedEntity.pos;
                needStanding = false;
            }
        }

        // Everything below (FSM update, contact damage, aggro, leash and network tick) runs only
        // on the authoritative side.
        if (gc.net.IsClient)
            return;

        if (fsm == null) {
            Debug.Log(this + " Why is fsm null?");
        }
        else {
            fsm.Update();
        }

        if (contactOtherDamageTimer.expired()) {
            if (enableDamagePlaceables && creatureData.contactPlaceableDamage != 0) {
                DoPlaceableDamage();
            }
            if (enableDamageTiles && creatureData.contactTileDamage != 0) {
                DoTileDamage();
            }

            contactOtherDamageTimer.reset();
        }

        // Keeps the entity's near-entity scan at least as wide as the aggro radius, so
        // nearEntities covers every candidate.
        if (scriptedEntity.nearEntityRange < aggroRange)
            scriptedEntity.nearEntityRange = aggroRange;

        // monsters that don't want hate, or have the wrong faction and entity type don't auto aggro.
        // also if we are still counting down blocktimer we cant auto aggro see attack effect for an example
        if (hateBlockTimer.expired()) {
            // The tick needs all of these: the block timer expired, some nearHate or hateDecay, a
            // non-zero aggroRange with the tick timer expired, and a target type or faction.
            if (nearHate > 0 || hateDecay > 0) {

                if (aggroRange != 0 && aggroUpdateTimer.expired()) {
                    if (targetEntityTypeID != 0 || targetFactionID != 0) {


                        // worstHate ends as the index of the live slot with the highest hate, or
                        // -1. Because the compare is strict, ties keep the earlier index.
                        int worstHate = -1;
                        // DECAY BLOCK
                        for (int i = 0; i < targets.Length; ++i) {
                            // Low slots lose their target but keep their hate value. For example,
                            // 0.3 decaying by 0.05 while out of range reaches about 0.05 after
                            // five ticks and is cleared around the sixth.
                            if (targets[i].hate <= minHateRatio) {
                                targets[i].target = null;
                            }
                            else {
                                if (targets[i].target == null)
                                    continue;

                                // Targets that are no longer targetable or are in another world
                                // are dropped outright, whatever their hate.
                                if (targets[i].target.IsTargetable() == false || scriptedEntity.currentWorld != targets[i].target.GetWorld()) {
                                    targets[i].target = null;
                                    continue;
                                }

                                float distance = (targets[i].target.GetPosition() - scriptedEntity.pos).sqrMagnitude; //  always sqrt over comparisons for perf
                                // Targets inside aggroRange do not decay; only those outside it
                                // lose hateDecay per tick.
                                if (distance < aggroRange * aggroRange) {
                                    if (worstHate == -1 || targets[worstHate].hate < targets[i].hate)
                                        worstHate = i;
                                }
                                else {
                                    targets[i].hate -= hateDecay;
                                    targets[i].hate = Mathf.Clamp01(targets[i].hate);
                                    if (worstHate == -1 || targets[worstHate].hate < targets[i].hate)
                                        worstHate = i;
                                }
                            }
                        }

                        // IMPORTANT: this must happen after your DECAY BLOCK because DECAY BLOCK might clear out your hate!
                        IAggroTarget old = mostHated;
                        // The confused indicator shows only when a target is lost and the alert
                        // only when one is gained; switching straight between two targets shows
                        // neither.
                        if (worstHate == -1) {
                            if (mostHated != null)
                                DoConfused();
                            mostHated = null;
                        }
                        else {
                            if (mostHated == null)
                                DoAlert();
                            mostHated = targets[worstHate].target;
                        }

                        if (mostHated != old)
                            OnHateChange(old, mostHated);

                        // Hate added here counts toward the top target on the next tick, because
                        // the selection above has already run.
                        if (targetEntityTypeID != 0 || targetFactionID != 0) {
                            for (int i = 0; i < scriptedEntity.nearEntities.Length; ++i) {
                                Entity near = scriptedEntity.nearEntities[i];
                                // nearEntities is read up to its first null entry.
                                if (near == null)
                                    break;

                                float sqrToMe = (near.pos - scriptedEntity.pos).sqrMagnitude;
                                if (sqrToMe > aggroRange * aggroRange)
                                    continue;

                                // Stealth shrinks the radius. For aggroRange 10, a modifier of 100
                                // keeps the full 100 squared units, while 25 allows only 25, that
                                // is within 5 units.
                                if (near.entityTypeID == (ushort)EntityType.Player && sqrToMe > aggroRange * aggroRange * 0.01f * ((PlayerEntity)near).GetStealthModifier()) {
                                    continue;
                                }

                                // This filter applies only when targetFactionID is non-zero.
                                // Entities pass if they match the faction or the type or are
                                // Holopets; with a zero faction every nearby entity passes.
                                if (targetFactionID != 0 && near.factionID != targetFactionID && near.entityTypeID != targetEntityTypeID && near.entityTypeID != (ushort)EntityType.Holopet) {
                                    continue;
                                }

                                if (near._killed)
                                    continue;

                                AddHate(near as IAggroTarget, nearHate);
                            }
                        }
                        if (targetFactionID != 0) {
                            nearPlaceables.Clear();
                            // AddHate runs once for each tile in the circle whose home placeable
                            // is targetable and of the target faction.
                            scriptedEntity.EOSWorld.foreachTileCircle(Mathf.RoundToInt(scriptedEntity.pos.x), Mathf.RoundToInt(scriptedEntity.pos.y), Mathf.RoundToInt(aggroRange), delegate (int tileX, int tileY) {
                                Placeable place = scriptedEntity.EOSWorld.placeableLayer.GetPlaceableHome(new Point(tileX, tileY));
                                nearPlaceables.Add(place);
                                if (place != null && place.IsTargetable()) {
                                    if (place.GetFactionID() == targetFactionID) { // enemies attack home block always!
                                        AddHate(place, nearPlaceableHate);
                                    }
                                }
                            });
                        }
                    }
                    aggroUpdateTimer.set(aggroUpdateRate);
                }
            }
        }
        // Floating creatures (gravityFactor 0) may leash at any time; gravity-bound ones only
        // after first standing and while standing.
        if (creatureData.maxLeashRange != 0) {
            if (needStanding == false || scriptedEntity.gravityFactor == 0f) {
                if (scriptedEntity.gravityFactor == 0 || scriptedEntity.standing) {
                    // For example, with maxLeashRange 10, farAwayFromSpawn is true beyond 10 units
                    // and closeToSpawn beyond about 7.07, since 100 / 2 = 50 squared units.
                    bool farAwayFromSpawn = sqrSpawnDist > creatureData.maxLeashRange * creatureData.maxLeashRange;
                    bool closeToSpawn = sqrSpawnDist > creatureData.maxLeashRange * creatureData.maxLeashRange / 2;

                    // Beyond the range, hate is cleared and the timer restarts; while the timer
                    // runs the pull repeats each frame. Once within the 7.07 band the timer is
                    // forced done, which ends the leash.
                    if (farAwayFromSpawn || !leashTimer.expired()) {
                        Leash();
                        ClearHate();
                        if (!closeToSpawn) {
                            leashTimer.forceDone();
                        }
                        else if (farAwayFromSpawn) {
                            leashTimer.reset();
                        }
                    }
                }
            }
        }

        if (gc.net.IsServer) {
            // Sends a subject update at most once per networkUpdateTick interval; OnCreateUpdate
            // supplies the creature fields.
            if (networkUpdateTick.expired()) {
                scriptedEntity.info.SendSubjectUpdated(scriptedEntity);
                networkUpdateTick.reset();
            }
        }
    }

    #region Fixed Update BaseCreature States

    public override void fixedUpdate() {
        base.fixedUpdate();
        BaseCreature_FixedUpdate();
    }

    public virtual void BaseCreature_FixedUpdate() {

    }
    #endregion

    #region Draw Basecreature states

    public override void draw() {
        base.draw();
        BaseCreature_OnDraw();
    }

    public virtual void BaseCreature_OnDraw() {

    }
    #endregion

    #region Draw Gizmos BaseCreature states

    public override void drawGizmos() {
        base.drawGizmos();
        BaseCreature_OnDrawGizmos();
    }

    public virtual void BaseCreature_OnDrawGizmos() {

    }
    #endregion

    private void OnStandingStateChange(bool newStandingState) {
        // The FSM is told only off the client, but the hook runs everywhere.
        if (!gc.net.IsClient) {
            fsm.SendMessage(nameof(OnStandingStateChange), SendMessageOptions.DontRequireReceiver, newStandingState);
        }
        BaseCreature_OnStandingStateChange(newStandingState);
    }

    public virtual void BaseCreature_OnStandingStateChange(bool newStandingState) { }

    #region Contact Damage

    // these should never be overridden
    private void DoPlaceableDamage() {
        // A placeable spanning several tiles is damaged only once per pass. For example, size
        // (1.4, 2.6) uses radius Mathf.RoundToInt(2.6) = 3.
        var alreadyDamaged = new HashSet<Placeable>();
        var maxSize = scriptedEntity.size.x > scriptedEntity.size.y ? scriptedEntity.size.x : scriptedEntity.size.y;
        scriptedEntity.EOSWorld.foreachTileCircle(Mathf.RoundToInt(scriptedEntity.pos.x), Mathf.RoundToInt(scriptedEntity.pos.y), Mathf.RoundToInt(maxSize), delegate (int tileX, int tileY) {
            Placeable place = scriptedEntity.EOSWorld.placeableLayer.GetPlaceable(new Point(tileX, tileY));
            if (alreadyDamaged.Contains(place))
                return;

            alreadyDamaged.Add(place);

            if (place != null && place.IsTargetable()) {
                // Only placeables of the target faction take damage; the FSM gets
                // OnDamagePlaceable for each one hit.
                if (place.GetFactionID() == targetFactionID) {
                    place.receiveDamage(CreatureData.contactPlaceableDamageType, creatureData.contactPlaceableDamage, scriptedEntity, true);
                    fsm.SendMessage("OnDamagePlaceable", SendMessageOptions.DontRequireReceiver);
                }

            }
        });
    }

    /// <summary>
    /// Returns at once when contactTileDamageType is None. For example, width 1.3 and height 0.8
    /// give maxSize 1.3, so CeilToInt gives radius 2.
    /// </summary>
    private void DoTileDamage() {
        if (creatureData.contactTileDamageType == TileDamageType.None)
            return;
        var alreadyDamaged = new HashSet<Placeable>();
        var maxSize = scriptedEntity.size.x > scriptedEntity.size.y ? scriptedEntity.size.x : scriptedEntity.size.y + 0.1f;
        scriptedEntity.EOSWorld.foreachTileCircle(Mathf.RoundToInt(scriptedEntity.pos.x), Mathf.RoundToInt(scriptedEntity.pos.y), Mathf.CeilToInt(maxSize), delegate (int tileX, int tileY) {
            if (scriptedEntity.EOSWorld.CanDamageTile(true, TileDamageType.Blast, tileX, tileY) == false) {
                return;
            }
            // The third argument is a fresh fifty-fifty draw from the shared rand for each tile.
            scriptedEntity.EOSWorld.DoDamageTile(true, CreatureData.contactTileDamageType, rand.NextDouble() > 0.5, creatureData.contactTileDamage, tileX, tileY, true, true);
        });
    }
    #endregion
    public virtual void BaseCreature_Update() {

    }
    #region Taking Damage
    private void OnHateChange(IAggroTarget oldTarget, IAggroTarget newTarget) {
        // The FSM gets the old and new target first, then the hook does.
        fsm.SendMessage(nameof(OnHateChange), SendMessageOptions.DontRequireReceiver, oldTarget, newTarget);
        BaseCreature_OnHateChange(oldTarget, newTarget);
    }

    public virtual void BaseCreature_OnHateChange(IAggroTarget oldTarget, IAggroTarget newTarget) { }

    public virtual void BaseCreature_recieveDamage(DamageType damageType, int amount, Entity from) { }

    public override void receiveDamage(DamageType damageType, int amount, Entity from) {
        // While leashing is set, damage is ignored entirely, including the sound, the hook and
        // base.receiveDamage.
        if (leashing)
            return;

        if (scriptedEntity.health > 0) {// don't keep making impact sounds if we are already dying
            // Impact sounds are limited to one per 0.2 by soundBlockTimer and stop once health is
            // at or below zero.
            if (soundBlockTimer.expired() && creatureData.impactSound != string.Empty) {
                soundBlockTimer.reset();
                PlaySound(creatureData.impactSound, false);
            }
        }

        BaseCreature_recieveDamage(damageType, amount, from);

        // start taking damage, lets stop the free candy.
        hateBlockTimer.forceDone();

        base.receiveDamage(damageType, amount, from);

        if (from == null)
            return;

        // Projectile damage is credited to the projectile's owner; an ownerless projectile adds no
        // hate.
        if (from.entityTypeID == (ushort)EntityType.Projectile) {
            if (((nProjectile)from).owner == null) {
                return;
            }
            from = ((nProjectile)from).owner;
        }

        // Faction takes precedence; the entity type is checked only when targetFactionID is zero.
        if (targetFactionID != 0) {
            if (from.factionID == targetFactionID) {
                AddHate(from as IAggroTarget, damagedHate);
            }
        }
        else if (from.entityTypeID == targetEntityTypeID) {
            AddHate(from as IAggroTarget, damagedHate);
        }
    }

    /// <summary>
    /// Uses the same hate rules as receiveDamage, but with no leashing check and no
    /// projectile-to-owner redirection.
    /// </summary>
    public override void drainEnergy(int amount, Entity from) {
        if (from is Entity)
            base.drainEnergy(amount, from);
        else
            base.drainEnergy(amount, null);

        if (from == null)
            return;

        if (targetFactionID != 0) {
            if (from.factionID == targetFactionID) {
                AddHate(from as IAggroTarget, drainEnergyHate);
            }
        }
        else if (from.entityTypeID == targetEntityTypeID) {
            AddHate(from as IAggroTarget, drainEnergyHate);
        }
    }

    /// <summary>
    /// An existing entry accumulates, for example 0.9 + 0.3 clamps to 1.0. Otherwise the first
    /// empty or weaker slot is reset and takes the amount; with all slots stronger, nothing
    /// changes. Clients ignore the call.
    /// </summary>
    public void AddHate(IAggroTarget target, float amount) {
        if (gc.net.IsClient)
            return;

        int toOverWrite = -1;
        for (int i = 0; i < targets.Length; i++) {
            if (targets[i].target == target) {
                toOverWrite = i;
                break;
            }
        }
        for (int i = 0; toOverWrite == -1 && i < targets.Length; i++) {
            if (targets[i].target == null || targets[i].hate < amount) {
                toOverWrite = i;
                targets[i].hate = 0;
                break;
            }
        }

        if (toOverWrite == -1)
            return;

        targets[toOverWrite].target = target;
        targets[toOverWrite].hate += amount;
        targets[toOverWrite].hate = Mathf.Clamp01(targets[toOverWrite].hate);
    }

    public virtual void BaseCreature_onKill() { }

    public void Suicide() {
        // Routes 9999 Thermal damage, with the creature as its own source, through the entity's
        // receiveDamage.
        scriptedEntity.receiveDamage(DamageType.Thermal, 9999, scriptedEntity, DamageInfo.None, false);
    }
    #endregion
    public override void onKill() {

        // All sounds and loops are stopped before the hook and the FSM run, so they see empty
        // collections. The values are copied because Stop runs while the dictionary is being
        // cleared.
        lock (activeSounds) {
            for (var s = activeSounds.First; s != null; s = s.Next) {
                s.Value.Stop();
            }
            activeSounds.Clear();
        }

        lock (activeLoops) {
            var list = new List<SoundInstance>(activeLoops.Values);
            foreach (var instance in list) {
                instance.Stop();
            }
            activeLoops.Clear();
        }

        BaseCreature_onKill();
        fsm.SendMessage(nameof(onKill), SendMessageOptions.DontRequireReceiver);
        base.onKill();
    }

    public override void murdered(Entity murderer) {
        // Only the local player's kills progress the kill stat.
        if (murderer == EGame.i.getLocalPlayer())
            SteamAPI.CSteamAchievements_ProgressStat("STAT_MONSTER_KILLS");

        BaseCreature_OnMurdered(murderer);

        if (scriptedEntity.anims.ContainsKey("dead")) {
            var oldAnim = scriptedEntity.anims["dead"];
            deathEffect = new AnimationEffect(0, 0, scriptedEntity.animSheet.path, scriptedEntity.animSheet.width, scriptedEntity.animSheet.height, oldAnim.frameTime, oldAnim.sequence);
        }

        // give off exp
        if (murderer != null) {
            // Every player on the hate list gets scienceXP once, and the murderer is paid
            // separately only if absent from it. For example, two listed players plus an unlisted
            // murderer give three payouts. Hate slots are emptied during the loop.
            if (murderer.entityTypeID == (ushort)EntityType.Player) {
                bool payout = true;
                // pay every player on the hate list
                for (int i = 0; i < targets.Length; ++i) {
                    if (targets[i].target != null && targets[i].target.GetEoSEntity() != null) {
                        if (targets[i].target.GetEoSEntity().entityTypeID == (ushort)EntityType.Player) {
                            ((PlayerEntity)targets[i].target.GetEoSEntity()).Stats.AddScienceXP(CreatureData.scienceXP);
                            if (targets[i].target.GetEoSEntity() == (EoSEntity)murderer) {
                                payout = false;
                            }
                        }
                    }
                    targets[i].target = null;
                }

                // pay the murderer only if the hate list did not already pay them
                if (payout)
                    ((PlayerEntity)murderer).Stats.AddScienceXP(CreatureData.scienceXP);
            }
        }

        // On the server MakeGibs only broadcasts; gib and death-sound effects appear where the
        // message is received.
        MakeGibs();

        BlastIndicator.ForcedScreenShakeAtPoint(scriptedEntity.currentWorld, scriptedEntity.GetPosition().x, scriptedEntity.GetPosition().y, 10f, 0.1f, 0.35f);

        if (deathEffect != null) {
            // The death animation is placed at pos minus offset and mirrored to match the current
            // facing.
            deathEffect.pos = scriptedEntity.pos - scriptedEntity.offset;
            if (scriptedEntity.currentAnim != null)
                deathEffect.flipX = scriptedEntity.currentAnim.flipX;
            scriptedEntity.EOSWorld.spriteEffects.addEffect(EffectDepth.Entity, deathEffect);
        }
        base.murdered(murderer);
    }

    public virtual void BaseCreature_OnMurdered(Entity murderer) { }

    #region Animation part II ( States )

    public void UpdateDirection(float direction) // calls come from projectile firing / melee attacks etc...
    {
        if (scriptedEntity.currentAnim == null)
            return;

        // Only exactly -1 sets flipX false; any other value, 0 included, sets it true.
        if (direction == -1)
            scriptedEntity.currentAnim.flipX = false;
        else
            scriptedEntity.currentAnim.flipX = true;
    }

    public void SetFacing(bool _flipX, bool _flipY) {
        if (scriptedEntity.currentAnim == null)
            return;
        scriptedEntity.currentAnim.flipX = _flipX;
        scriptedEntity.currentAnim.flipY = _flipY;
    }



    // this does both - calls the anim change method if needed
    public void SetAnimation(string animationName) {
        if (animationName == string.Empty)
            return;

        var anim = scriptedEntity.anims[animationName];
        if (anim == null)
            return;

        // set the animation id (which will serialize)
        if (animationsByIndex.Contains(anim) == false)
            return;

        currentAnimationIndex = animationsByIndex.IndexOf(anim);

        if (scriptedEntity.currentAnim != anim) {
            if (!anim.stop)
                anim.rewind();
            BaseCreature_OnAnimationChange(animationName);
        }

        scriptedEntity.currentAnim = anim;
    }

    /// <summary>
    /// Used when applying network updates; indexes past the cached list are ignored, and the hook
    /// runs only when both the index and the current animation change.
    /// </summary>
    private void SetAnimation(int animationIndex) {
        if (animationIndex >= animationsByIndex.Count)
            return;

        var anim = animationsByIndex[animationIndex];
        if (currentAnimationIndex != animationIndex) {
            string animationName = string.Empty;
            foreach (var end in scriptedEntity.anims) {
                if (anim == end.Value) {
                    animationName = end.Key;
                }
            }

            if (scriptedEntity.currentAnim != anim) {
                if (!anim.stop)
                    anim.rewind();
                BaseCreature_OnAnimationChange(animationName);
            }
        }

        currentAnimationIndex = animationIndex;
        scriptedEntity.currentAnim = anim;
    }

    public virtual void BaseCreature_OnAnimationChange(string newAnimation) {

    }

    #endregion

    #region Networking

    /// <summary>
    /// The layout is hook fields, base fields, animation index byte, target uniqueID (0 for none),
    /// flipX, flipY, pad bits. OnReceiveUpdate reads them in the same order.
    /// </summary>
    public override void OnCreateUpdate(Lidgren.Network.NetOutgoingMessage msg) {
        BaseCreature_OnCreateUpdate(msg);
        base.OnCreateUpdate(msg);

        msg.Write((byte)currentAnimationIndex);
        if (mostHated != null && mostHated is INetworkSubject) {
            msg.Write((mostHated as INetworkSubject).info.uniqueID);
        }
        else {
            msg.Write((ushort)0);
        }
        if (scriptedEntity.currentAnim == null) {
            msg.Write(false);
            msg.Write(false);
        }
        else {
            msg.Write(scriptedEntity.currentAnim.flipX);
            msg.Write(scriptedEntity.currentAnim.flipY);
        }
        msg.WritePadBits();
    }

    public virtual void BaseCreature_OnCreateUpdate(Lidgren.Network.NetOutgoingMessage msg) {

    }

    public override void OnReceiveUpdate(Lidgren.Network.NetIncomingMessage msg) {
        BaseCreature_OnReceiveUpdate(msg);
        base.OnReceiveUpdate(msg);
        SetAnimation(msg.ReadByte());
        ushort hateTarget = msg.ReadUInt16();
        // On clients only the indicators react to target changes; OnHateChange is not called here.
        if (hateTarget == 0) {
            if (mostHated != null)
                DoConfused();
            mostHated = null;
        }
        else {
            if (mostHated == null)
                DoAlert();
            mostHated = gc.net.GetNetworkSubject(hateTarget) as IAggroTarget;
        }
        SetFacing(msg.ReadBoolean(), msg.ReadBoolean());
        msg.ReadPadBits();
    }

    public virtual void BaseCreature_OnReceiveUpdate(Lidgren.Network.NetIncomingMessage msg) {

    }

    private void DoAlert() {
        if (lastAggroEffect != null) {
            lastAggroEffect.loop = true;
            lastAggroEffect.done = true;
        }
        // For example, size (2, 2) with zero offsets gives x = 2 * 0.5 - 0.5 = 0.5 and y = 1 - 1 =
        // 0. Frames 0 to 3 repeat seven times at 0.1 each, so it plays for about 2.8.
        lastAggroEffect = new AnimationEffect((scriptedEntity.size.x - (scriptedEntity.offset.x + aggroIndicatorOffset.x)) * 0.50f - 0.5f, scriptedEntity.size.y * 0.50f + scriptedEntity.offset.y - 1f, "atlas.monsterTriggers", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3 }, false);
        scriptedEntity.effects.addEffect(EffectDepth.NoLight, lastAggroEffect);
    }

    private void DoConfused() {
        if (lastAggroEffect != null) {
            lastAggroEffect.loop = true;
            lastAggroEffect.done = true;
        }
        // Same placement and timing as DoAlert, but uses the confused sheet.
        lastAggroEffect = new AnimationEffect((scriptedEntity.size.x - (scriptedEntity.offset.x + aggroIndicatorOffset.x)) * 0.50f - 0.5f, scriptedEntity.size.y * 0.50f + scriptedEntity.offset.y - 1f, "atlas.monsterTriggersConfused", 32, 32, 0.1f, new int[] { 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3 }, false);
        scriptedEntity.effects.addEffect(EffectDepth.NoLight, lastAggroEffect);
    }
    #endregion
    #region Firing Projectiles

    /// <summary>
    /// The fields are read in the same order FireProjectile writes them. lightRadius is present
    /// only when brightness is non-zero, and AoE only when range is non-zero.
    /// </summary>
    protected void FireProjectileReceived(Lidgren.Network.NetIncomingMessage msg) {
        // because we are receiving a message, we will emit a projectile on the client
        ProjectileData projdata = EGame.i.getDatabase().getTangible<ProjectileData>(msg.ReadUInt32());
        Vector2 pos = new Vector2(msg.ReadFloat(), msg.ReadFloat());
        Vector2 velv = new Vector2(msg.ReadFloat(), msg.ReadFloat());
        float bri = msg.ReadFloat();
        float lightRadius = 0;
        if (bri != 0)
            lightRadius = msg.ReadFloat();
        int maxlife = msg.ReadByte();
        int range = msg.ReadInt16();
        int AoE = 0;
        if (range != 0)
            AoE = msg.ReadInt16();
        // does this need to be a thing? we cant guarentee entities will exist on clients if they are outside the network bubble of this entity
        ushort targetID = msg.ReadUInt16(); // if not the readUInt16 will make streamposition screwed for the rest of the message, forever, and you will crash the client!
        IAggroTarget target = null;
        if (targetID == 0) {
            target = null;
        }
        else {
            target = gc.net.GetNetworkSubject(targetID) as IAggroTarget;
        }
        Entity entityTarget = (Entity)target;
        int tileDamage = msg.ReadInt16();

        ProjectileConfig config = new ProjectileConfig {
            position = pos,
            muzzleForward = velv,
            brightness = bri,
            lightRadius = lightRadius,
            maxLifeTime = maxlife,
            damageRange = range,
            AoEDamage = AoE,
            target = entityTarget,
            tileDamage = tileDamage
        };
        FireProjectile(projdata, config);
    }

    public nProjectile FireProjectile(ProjectileData projdata, ProjectileConfig oldConfig) {
        // A positive fireSpeed keeps only the direction. For example, muzzleForward (3, 4) with
        // fireSpeed 10 becomes (6, 8).
        if (oldConfig.fireSpeed > 0)
            oldConfig.muzzleForward = oldConfig.muzzleForward.normalized * oldConfig.fireSpeed;
        // convert the config from the one the calling code uses, to a new one with more detail, again calling code can override it further if desired.
        nProjectileConfiguration config = new nProjectileConfiguration();
        config.spriteSheet = projdata.sprite;
        config.animFrames = projdata.animFrames;
        config.damageType = CreatureData.attackDamageType;
        config.size = projdata.colliderSize;
        config.knockBackStrength = 10f;
        config.impactSprite = projdata.impactFX;
        config.impactFrameCount = projdata.impactFrames;
        config.impactFps = 0.05f;
        config.impactSound = projdata.impactSound;
        config.impactSpritePixelSize = projdata.baseImpactSize;
        config.inhertOwnerVelocity = projdata.inheritOwnerVelocity;
        config.lightBrightness = oldConfig.brightness;
        config.lightRadius = oldConfig.lightRadius;
        config.healthDamageAmount = selectedAttackDamage;
        config.areaRange = oldConfig.damageRange;
        config.areaHealthDamage = oldConfig.AoEDamage;
        config.tileDamage = oldConfig.tileDamage;
        config.destoryOnTerrainCollide = projdata.killOnTerrainCollide;
        // The creature is passed as owner and the projectile gets its faction, so hits credit it
        // through receiveDamage's owner redirect.
        nProjectile proj = nProjectile.CreateProjectile(oldConfig.position, oldConfig.muzzleForward, oldConfig.maxLifeTime, scriptedEntity, config, scriptedEntity.EOSWorld);
        proj.factionID = scriptedEntity.factionID;
        proj.bounciness = projdata.bounciness;
        proj.minBouceVelocity = projdata.minBounceVelocity;
        proj.gravityFactor = projdata.gravityFactor;
        proj.customEntity = oldConfig.target; // don't send this projectile off into never never land!

        // Receivers rebuild the projectile from this message through FireProjectileReceived; there
        // IsServer is false, so it is not sent again.
        if (gc.net.IsServer) {
            Lidgren.Network.NetOutgoingMessage om = gc.net.CreateMessage(0);
            om.Write(projdata.uniqueID);
            om.Write(oldConfig.position.x);
            om.Write(oldConfig.position.y);
            om.Write(oldConfig.muzzleForward.x);
            om.Write(oldConfig.muzzleForward.y);
            om.Write(oldConfig.brightness);
            if (oldConfig.brightness != 0)
                om.Write(oldConfig.lightRadius);
            // maxLifeTime travels as one byte; damageRange, AoEDamage and tileDamage travel as
            // 16-bit values.
            om.Write((byte)oldConfig.maxLifeTime);
            om.Write((ushort)oldConfig.damageRange);
            if (oldConfig.damageRange != 0)
                om.Write((ushort)oldConfig.AoEDamage);
            // A null or killed target is sent as 0, which receivers turn into no target.
            if (oldConfig.target != null && oldConfig.target._killed == false) {
                om.Write((oldConfig.target as INetworkSubject).info.uniqueID);
            }
            else {
                om.Write((ushort)0);
            }
            om.Write((ushort)oldConfig.tileDamage);
            SendMessageInternal(om, BaseCreatureMessage.Projectile, false);
        }
        BaseCreature_OnFireProjectile(proj);
        return proj;
    }

    /// <summary>
    /// Overrides that skip the base call also drop the fire sound, which only plays from the server
    /// since PlaySound(string) returns on clients.
    /// </summary>
    public virtual void BaseCreature_OnFireProjectile(nProjectile projectile) {
        if (creatureData.fireSound != string.Empty) {
            PlaySound(creatureData.fireSound);
        }
    }
    #endregion // Projectiles
    #region Gibs

    /// <summary>
    /// The server broadcasts only; the gib emitter and death sound are produced where the message
    /// is received.
    /// </summary>
    public void MakeGibs() {
        if (gc.net.IsServer) {
            Lidgren.Network.NetOutgoingMessage om = gc.net.CreateMessage(1);
            SendMessageInternal(om, BaseCreatureMessage.MakeGibs, false);
        }
        else {
            if (creatureData.gibSheet != string.Empty && scriptedEntity.EOSWorld != null) {
                // A gibEmitter id that is missing from the database falls back to the default
                // emitter.
                if (creatureData.gibEmitter != string.Empty) {
                    ParticleEmitterData emitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>(creatureData.gibEmitter);
                    if (emitterData != null) {
                        scriptedEntity.EOSWorld.overParticleManager.CreateGibEmitter(scriptedEntity.pos, creatureData.gibSheet, emitterData);
                    }
                    else {
                        scriptedEntity.EOSWorld.overParticleManager.CreateGibEmitter(scriptedEntity.pos, creatureData.gibSheet, null);
                    }
                }
                else {
                    scriptedEntity.EOSWorld.overParticleManager.CreateGibEmitter(scriptedEntity.pos, creatureData.gibSheet, null);
                }
            }
            if (creatureData.deathSound != string.Empty) {
                var deathSound = EGame.i.getDatabase().getTangible<SoundData>(creatureData.deathSound);
                if (deathSound != null) {
                    gc.system.sound.Play(deathSound, scriptedEntity.pos);
                }
            }
        }
    }
    #endregion // Gibs

    #region Used for Dungeon Monsters
    protected Dungeon GetDungeon() {
        // Returns a dungeon only inside an EdgeAlternateWorld whose dungeonID is non-zero;
        // elsewhere it returns null.
        if (scriptedEntity.EOSWorld != null && scriptedEntity.EOSWorld is EdgeAlternateWorld) {
            EdgeAlternateWorld altWorld = scriptedEntity.EOSWorld as EdgeAlternateWorld;
            if (altWorld.dungeonID != 0) {
                return EGame.i.getOverworld().dungeonManager.GetDungeon(altWorld.dungeonID);
            }
        }
        return null;
    }

    /// <summary>
    /// Follows the same world check as GetDungeon and returns null when the dungeon itself cannot
    /// be found.
    /// </summary>
    protected DungeonRoom GetDungeonRoom() {
        if (scriptedEntity.EOSWorld != null && scriptedEntity.EOSWorld is EdgeAlternateWorld) {
            EdgeAlternateWorld altWorld = scriptedEntity.EOSWorld as EdgeAlternateWorld;
            if (altWorld.dungeonID != 0) {
                Dungeon dungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(altWorld.dungeonID);
                if (dungeon != null) {
                    return dungeon.getRoom(altWorld.roomID);
                }
            }
        }
        return null;
    }
    #endregion

    #region IPawnMaster methods
    public void OnPawnDraw(Pawn pawn) {
        BaseCreature_OnPawnDraw(pawn);
    }
    public virtual void BaseCreature_OnPawnDraw(Pawn pawn) { }

    public void OnPawnCreated(Pawn pawn) {
        BaseCreature_OnPawnCreated(pawn);
    }
    public virtual void BaseCreature_OnPawnCreated(Pawn pawn) { }

    public void OnPawnKilled(Pawn pawn) {
        BaseCreature_OnPawnKilled(pawn);
    }
    public virtual void BaseCreature_OnPawnKilled(Pawn pawn) { }

    public void OnPawnUpdate(Pawn pawn) {
        BaseCreature_OnPawnUpdate(pawn);
    }
    public virtual void BaseCreature_OnPawnUpdate(Pawn pawn) { }

    public void OnPawnFixedUpdate(Pawn pawn) {
        BaseCreature_OnPawnFixedUpdate(pawn);
    }
    public virtual void BaseCreature_OnPawnFixedUpdate(Pawn pawn) { }

    /// <summary>
    /// The hook's return value becomes the damage result; the default passes the amount through
    /// unchanged.
    /// </summary>
    public int OnPawnDamaged(Pawn pawn, int amount) {
        return BaseCreature_OnPawnDamaged(pawn, amount);
    }
    public virtual int BaseCreature_OnPawnDamaged(Pawn pawn, int amount) {
        return amount;
    }

    public void OnPawnMurdered(Pawn pawn, Entity murderer) {
        BaseCreature_OnPawnMurdered(pawn, murderer);
    }
    public virtual void BaseCreature_OnPawnMurdered(Pawn pawn, Entity murderer) { }

    public EdgeDynamicWorld GetPawnMasterWorld() {
        return scriptedEntity.EOSWorld;
    }

    public Vector2 GetPawnMasterPosition() {
        return scriptedEntity.pos;
    }
    public void OnPawnCheck(Pawn pawn, Entity check) {
        BaseCreature_OnPawnCheck(pawn, check);
    }
    public virtual void BaseCreature_OnPawnCheck(Pawn pawn, Entity check) {

    }
    #endregion
    #region Flags

    public override string GetHoverText() {
        return scriptedEntity.data.name;
    }

    /// <summary>
    /// True stores the flag in customData and false removes the key. This is the only broadcast
    /// sent with replicated set to true; receivers apply it through this same method without
    /// sending it again.
    /// </summary>
    public void SetFlag(string flagName, bool value) {
        if (flagName == null || flagName == string.Empty)
            return;

        if (value)
            scriptedEntity.customData.set(flagName, true);
        else if (scriptedEntity.customData._data.ContainsKey(flagName))
            scriptedEntity.customData._data.Remove(flagName);

        if (gc.net.IsServer) {
            var om = gc.net.CreateMessage(0);
            om.Write(flagName);
            om.Write(value);
            om.WritePadBits();
            SendMessageInternal(om, BaseCreatureMessage.SetFlag, true);
        }
    }

    #endregion
}
