/*
 * Runs a multi-stage world event over a rectangular area; each stage pairs a script with a
 * conditional, both built by name from factories and fed the event's lifecycle calls. The server
 * drives progress: AdvanceStage calls SetStage, which swaps both objects and runs DoActivateStage
 * to show banners, change placeables and spawn emitters. OnStageConditional applies the
 * conditional's own placeable changes and can end the event through SetComplete. Each change is
 * broadcast as a subject message whose first byte is a PredefinedEventPacket tag, and clients
 * rebuild the event from the Add packet that CreatePacket writes and ReceivePacket reads. Once the
 * event is complete, update, wake, sleep and game events are ignored.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// 
/// Notes:
/// Predefined Events are Not limited to #1 type per stage, as many world game objects as 
/// needed can be used to add to an event.  For example, you can have a monster and an
/// entity and two position entities all being moved at once for a specific stage.
/// 
/// Upon Completion of a predefined event, all systems should be put offline unless
/// the scene external API has specified otherwise.
/// </summary>

public class PredefinedEvent : INetworkSubject {

    private const ushort VERSION = 0;

    private NetworkSubjectInfo _info = new NetworkSubjectInfo();

    public NetworkSubjectInfo info {
        get { return _info; }
    }

    public virtual byte SubjectTypeID {
        get { return (byte)NetSubjects.PredefinedEvent; }
    }

    public int SubjectChannelID {
        get { return 1; }
    }




    /// <summary>
    /// Behavior object of the current stage, replaced on every stage change; it stays null when the
    /// factory makes none, so each use checks for null.
    /// </summary>
    private PredefinedEventStageScript script;
    /// <summary>
    /// The current stage's completion test, recreated alongside script; Update ticks it only until
    /// conditionalMet is set.
    /// </summary>
    private PredefinedEventStageConditional conditional;

    public PredefinedEventData data { get; private set; } // Static data
    private Point position; // Area in world
    private Point size; // Area in world

    /// <summary>
    /// Index into data.stages; packets carry it as one byte, so only values 0 to 255 survive the
    /// trip.
    /// </summary>
    private int stageIndex; // Current Stage if not complete
    private bool complete;

    private string[] goals = new string[4]; // Goals per stage supported up to 4?
    /// <summary>
    /// Set once per stage by OnStageConditional, and reset to false whenever a stage's conditional
    /// is created.
    /// </summary>
    private bool conditionalMet; // Is scene conditional for changing stages external to this event?

    public CustomData customData;
    /// <summary>
    /// Wake hands scripts the time elapsed since this value. Example: lastAwakeTime 10 and Wake(25)
    /// give a delta of 15, and lastAwakeTime becomes 25.
    /// </summary>
    public float lastAwakeTime;

    public EdgeDynamicWorld world;

    /// <summary>
    /// Lets the first Wake activate the current stage; each path that already ran DoActivateStage
    /// clears it so activation is not repeated.
    /// </summary>
    private bool neverWoke = true;

    /// <summary>
    /// Limits camera shake in Update to one shake per timer period.
    /// </summary>
    private Timer shakeTimer = new Timer(1f);

    private bool forceUnlockTiles;

    /// <summary>
    /// Emitter definitions keyed by uniqueName, whose spawned objects later stages or completion
    /// destroy; every access here runs inside a ThreadEvents.Main delegate.
    /// </summary>
    private Dictionary<string, UnityParticleEmitter> stageEmitters = new Dictionary<string, UnityParticleEmitter>();

    

    /// <summary>
    /// With loaded set, script creation is left to OnLoad, which knows the saved stage. Otherwise
    /// stageIndex is still 0 here, so the first stage's script and conditional are built and
    /// initialized without activating the stage.
    /// </summary>
    public PredefinedEvent(EdgeDynamicWorld world, PredefinedEventData data, Point position, Point size, bool loaded = false) {
        // Assign very basic properties
        this.data = data;
        this.position = position;
        this.size = size;
        this.world = world;


        // World scope plus position and world ID tell the network layer which clients this subject
        // concerns; Update refreshes the last two on each tick.
        this.info.networkScope = NetworkScope.World;
        this.info.position = new Vector2(position.x, position.y);
        if (world != null) {
            this.info.worldID = world.worldID;
        }
        this.customData = new CustomData();

        // Data was loaded from a save file, skip default initialization
        if (loaded) {
            return;
        }

        // If data is valid, initialize scene -- Note data may not always be valid (from save file)
        if (data != null) {
            EGame.instance.getPredefinedEventFactory().Create(data.stages[stageIndex].script, out script);

            if (script != null) {
                script.OnInit(this);
            }

            EGame.instance.getPredefinedEventConditionalFactory().Create(data.stages[stageIndex].conditional.script, out conditional);


            // Assume stage conditional is loaded
            conditionalMet = false;

            if (conditional != null) {
                conditional.OnInit(this);
            }
        }
    }


    /// <summary>
    /// Returns null once complete, even though the script field is kept.
    /// </summary>
    public PredefinedEventStageScript getCurrentStageScript() {
        if(complete) {
            return null;
        }

        return this.script;
    }


    /// <summary>
    /// Server-only. Prefixes the caller's payload with a StageMessage tag byte, which is why
    /// capacity is one byte above the payload; receivers route it to the current script's
    /// OnReceiveStageMessage.
    /// </summary>
    public void SendStageMessage(NetOutgoingMessage msg) {
        if (gc.net.IsClient) {
            Debug.LogError("Error: Stage Messages are send-able from the server only, tried to send message for event from client side: " + data.guid);
            return;
        }

        NetOutgoingMessage wrap = gc.net.CreateMessage(((NetBuffer)msg).LengthBytes + 1);
        wrap.Write((byte) PredefinedEventPacket.StageMessage);
        wrap.Write((NetBuffer)msg);

        info.SendSubjectMessage(this, false, wrap);

    }


    public void SetForceUnlockTile(bool set) {
        this.forceUnlockTiles = set;
    }


    public PredefinedEventStage GetCurrentStage() {
        return data.stages[stageIndex];
    }

    public int GetStageIndex() {
        return stageIndex;
    }

    /// <summary>
    /// Returns true only when the event moved on to a following stage. Example: with 3 stages at
    /// index 2, 3 &gt;= 3, so the script is deactivated, the event completes and false is returned.
    /// </summary>
    public bool AdvanceStage() {

        // Do not attempt to set stage from clients, server control only?
        if (gc.net.IsClient) {
            return false;
        }

        // If complete exit earlier
        if (complete) {
            return false;
        }

        // If stage advances to terminal conditional, do not advance stage, set complete on script
        if (stageIndex + 1 >= data.stages.Length) {
            if (script != null) {
                script.OnDeactivateStage(this);
            }

            this.SetComplete();

            return false;
        }


        // Increase stage index
        SetStage(stageIndex + 1);

        // Broadcast to clients if server
        if (gc.net.IsServer) {
            // SetStage runs before this, so the packet carries the new index and the new script's
            // state. Layout: Stage tag, index byte, script state, conditional state; the client
            // reads the index, runs SetStage and passes the remainder to the new script only.
            NetOutgoingMessage msg = gc.net.CreateMessage();
            msg.Write((byte)PredefinedEventPacket.Stage);
            msg.Write((byte)stageIndex);

            if (script != null) {
                script.OnSendStatePacket(this, msg);
            }

            if (conditional != null) {
                conditional.OnSendStatePacket(this, msg);
            }

            info.SendSubjectMessage(this, false, msg);

        }


        return true;
    }


    /// <summary>
    /// Order matters: the old script is deactivated before the index moves. The new script is
    /// initialized and its stage activated before the new conditional replaces the old one. When
    /// the factory yields no script, this path skips the stage's banner and placeable changes.
    /// </summary>
    private void SetStage(int index) {
        // Deactivate previous script
        if(script != null) {
            script.OnDeactivateStage(this);
        }

        stageIndex = index;

        // Get new script
        EGame.instance.getPredefinedEventFactory().Create(data.stages[stageIndex].script, out script);
        // Initialize, no need to load new states, scene was activated already to be at this state
        if (script != null) {
            script.OnInit(this);
            this.DoActivateStage();
            neverWoke = false;
        }


        // Get new conditional 
        EGame.instance.getPredefinedEventConditionalFactory().Create(data.stages[stageIndex].conditional.script, out conditional);
        // Initialize, no need to load new states, scene was activated already to be at this state
        conditionalMet = false;
        if (conditional != null) {
            conditional.OnInit(this);
        }

    }


    /// <summary>
    /// Its effects run once; later calls return at the flag. Steam stats progress only where a
    /// local player exists, and the banner reaches that player only within 32 units of the area on
    /// any side. Example: position (100,200) with size (50,40) scans from (68,168) over 114 by 104.
    /// </summary>
    public void SetComplete() {

        if (complete) {
            return;
        }


        complete = true;

        if (EGame.instance.getLocalPlayer() != null) {
            SteamAPI.CSteamAchievements_ProgressStat("W_PE");

            if (data.completeStat != string.Empty) {
                SteamAPI.CSteamAchievements_ProgressStat("W_PEC_"+ data.completeStat);
            }
        }


        world.getEntitiesInAreaStep(position.x - 32, position.y - 32, size.x + 64, size.y + 64, delegate (Entity entity) {

            if(entity == EGame.instance.getLocalPlayer()) {
                BannerTextUIAPI.AddBannerPopup("999");
                return false;
            }

            return true;
        });

        // GameObject.Destroy is a Unity call, so it is queued for the main thread. Clearing the
        // map there keeps later stages from destroying the same objects again.
        ThreadEvents.Main(delegate {
            foreach (var emitter in stageEmitters.Values) {
                for (int i = 0; i < emitter.emitters.Count; i++) {
                    GameObject.Destroy(emitter.emitters[i]);
                }
            }

            stageEmitters.Clear();
        }, null);
        


        // Clients handle the Completed tag by calling this method themselves, where IsServer is
        // false, so nothing is echoed back.
        if (gc.net.IsServer) {
            NetOutgoingMessage msg = gc.net.CreateMessage(1);

            msg.Write((byte)PredefinedEventPacket.Completed);

            info.SendSubjectMessage(this, false, msg);

        }
    }

    public bool IsComplete() {
        return complete;
    }


    /// <summary>
    /// Forwards to the script first, then the conditional; ignored after completion.
    /// </summary>
    public void OnGameEvent(PredefinedEventGameEvents gameEvt, object parameter) {

        if (complete) {
            return;
        }

        // Tell current script about event _only if stage change_
        if (script != null) {
            script.OnGameEvent(this, gameEvt, parameter);
        }

        if (conditional != null) {
            conditional.OnGameEvent(this, gameEvt, parameter);
        }


    }

    private void OnGameEventPacket(NetIncomingMessage msg) {
    }


    /// <summary>
    /// Completion overrides the script, and with no script the goal is empty.
    /// </summary>
    public string GetGoal() {

        if (complete) {
            return "W_PEC_Complete";
        }

        if (script != null) {
            return script.GetGoal(this);
        }

        return string.Empty;
    }


    /// <summary>
    /// The W_PEC_ prefix is added whether or not the conditional has been met.
    /// </summary>
    public string GetConditional() {

        if (complete) {
            return string.Empty;
        }

        if (conditional != null) {
            if (conditionalMet) {
                return "W_PEC_" + conditional.GetCondition(this);
            } else {
                return "W_PEC_" + conditional.GetCondition(this);
            }
        }

        return string.Empty;
    }



    /// <summary>
    /// The script writes into the same CustomData, so its keys share one store with stageIndex,
    /// complete and conditionalMet.
    /// </summary>
    public void OnSave() {

        customData.set("stageIndex", stageIndex);
        customData.set("complete", complete);
        customData.set("conditionalMet", conditionalMet);

        if (script != null) {
            script.OnSave(this, customData);
        }

    }


    /// <summary>
    /// Expects an event built with loaded set. Script and conditional are rebuilt for the saved
    /// stage without DoActivateStage, so neverWoke stays true and the first Wake performs
    /// activation. conditionalMet is reset, then overwritten from the save, and script.OnLoad runs
    /// last, after OnInit.
    /// </summary>
    public void OnLoad() {

        if (customData.get("stageIndex", out stageIndex)) {
            // Get new script
            EGame.instance.getPredefinedEventFactory().Create(data.stages[stageIndex].script, out script);
            // Initialize, no need to load new states, scene was activated already to be at this state
            if (script != null) {
                script.OnInit(this);
            }

            // Get new conditional 
            EGame.instance.getPredefinedEventConditionalFactory().Create(data.stages[stageIndex].conditional.script, out conditional);
            // Initialize, no need to load new states, scene was activated already to be at this state
            conditionalMet = false;
            if (conditional != null) {
                conditional.OnInit(this);
            }

        }

        customData.get("complete", out complete);
        customData.get("conditionalMet", out conditionalMet);

        if (script != null) {
            script.OnLoad(this, customData);
        }

    }


    public Point GetPosition() {
        return position;
    }

    public Point GetSize() {
        return size;
    }

    public Rect GetRect() {
        return new Rect(position.x, position.y, size.x, size.y);
    }


    public void GenerateArea(ITerrain terrain, Vector2 position) {
    }



    /// <summary>
    /// Ticks only while incomplete. The conditional stops getting updates once met, while the
    /// script keeps ticking until the stage changes or the event completes.
    /// </summary>
    public void Update() {
        if (complete) {
            return;
        }

        var stage = this.GetCurrentStage();

        
        // Stages with zero shakePower never shake. Otherwise the timer resets after each shake
        // pass, so a local player inside the 32-unit margin gets at most one shake per period.
        if (stage.shakePower != 0.0f && shakeTimer.expired()) {

            world.getEntitiesInAreaStep(position.x - 32, position.y - 32, size.x + 64, size.y + 64, delegate (Entity entity) {

                // Force camera shake on local player
                if (entity == EGame.instance.getLocalPlayer()) {
                    gc.system.ShakeCamera(1f, stage.shakePower);
                    return false;
                }

                return true;
            });


            shakeTimer.reset();
        }



        if (world != null) {
            info.worldID = world.worldID;
        }
        info.position = new Vector2(position.x, position.y);

        // Tell current script about update if stage has not changed
        if (this.script != null) {
            this.script.OnUpdate(this);
        }

        // Tell current script about update if stage has not changed
        if (this.conditional != null && !conditionalMet) {
            this.conditional.OnUpdate(this);
        }

    }



    // Used to tell the world generation stuff if tiles in the area are locked until this py is complete
    public bool IsTileLocked() {

        // forceUnlockTiles overrides the data; otherwise tiles stay locked only while
        // lockedTillComplete is set and the event is incomplete.
        if (forceUnlockTiles) {
            return false;
        }

        return data.lockedTillComplete && !complete;

    }

    public Biome GetBiomeOverride() {
        if (complete) {
            return Biome.None;
        }
        return data.biomeOverride;
    }


    /// <summary>
    /// Ignored once complete. The first wake of a loaded or newly built event activates its stage;
    /// script and conditional then get the elapsed delta, and the server follows with a state
    /// update.
    /// </summary>
    public void Wake(float wakeTime) {

        if (complete) {
            return;
        }

        // Activate the current stage the first time the event wakes
        if (neverWoke && script != null) {
            this.DoActivateStage();
            neverWoke = false;
        }

        float delta = wakeTime - lastAwakeTime;
        lastAwakeTime = wakeTime;

        // Tell current script about wake
        if (this.script != null) {
            this.script.OnWake(this, delta);
        }

        // Tell current script about wake
        if (this.conditional != null) {
            this.conditional.OnWake(this, delta);
        }

        if (gc.net.IsServer) {
            SendStateUpdate();
        }

    }


    /// <summary>
    /// Layout: UpdateState tag, then script state, then conditional state; clients pass everything
    /// after the tag to the script's OnReceiveStatePacket.
    /// </summary>
    public void SendStateUpdate() {
        if (!gc.net.IsServer) {
            return;
        }

        NetOutgoingMessage msg = gc.net.CreateMessage();
        msg.Write((byte)PredefinedEventPacket.UpdateState);

        if (script != null) {
            script.OnSendStatePacket(this, msg);
        }

        if (conditional != null) {
            conditional.OnSendStatePacket(this, msg);
        }

        info.SendSubjectMessage(this, false, msg);
    }

    // Utility functions

    public void ActivatePlaceablesByGUID(string placeableGUID) {

        // Matches by the placeable data GUID over the exact area with no margin, unlike the
        // NameTag lists used during stage activation.
        world.GetPlaceablesInAreaStep(position.x, position.y, size.x, size.y, delegate (Placeable placeable) {

            if (placeableGUID == placeable.data.guid) {
                placeable.OnPredefinedEventActivate(this);
            }

        });

    }


    public void DeactivatePlaceablesByGUID(string placeableGUID) {
        world.GetPlaceablesInAreaStep(position.x, position.y, size.x, size.y, delegate (Placeable placeable) {

            if (placeableGUID == placeable.data.guid) {
                placeable.OnPredefinedEventDeactivate(this);
            }

        });
    }
    

    /// <summary>
    /// Banner and sound reach only the local player inside the exact area. Every placeable in the
    /// area then gets OnPredefinedEventStageChanged and is matched by NameTag in the order
    /// activate, deactivate, destroy, hide, show. As a result, a name in both the hidden and shown
    /// lists ends up shown. The script's OnActivateStage comes last.
    /// </summary>
    private void DoActivateStage() {

        var stage = this.GetCurrentStage();
        
        if(stage.startBannerText != string.Empty || stage.playSound != string.Empty) {
            world.getEntitiesInAreaStep(position.x, position.y, size.x, size.y, delegate (Entity entity) {

                // Play sound for the event
                if (entity == EGame.instance.getLocalPlayer()) {

                    if (stage.startBannerText != string.Empty) {
                        BannerTextUIAPI.AddCenterBannerText(stage.startBannerText);
                    }

                    if (stage.playSound != string.Empty) {
                        gc.system.sound.Play(EGame.instance.getDatabase().getTangible<SoundData>(stage.playSound), false);
                    }

                    return false;
                }

                return true;
            });
        }
        
        


        world.GetPlaceablesInAreaStep(position.x, position.y, size.x, size.y, delegate (Placeable placeable) {
            placeable.OnPredefinedEventStageChanged(this);


            for (int i = 0; i < stage.activatePlaceableName.Length; i++) {
                if (stage.activatePlaceableName[i] == placeable.NameTag) {
                    placeable.OnPredefinedEventActivate(this);
                }
            }

            for (int i = 0; i < stage.deactivatePlaceableName.Length; i++) {
                if (stage.deactivatePlaceableName[i] == placeable.NameTag) {
                    placeable.OnPredefinedEventDeactivate(this);
                }
            }

            for (int i = 0; i < stage.destroyPlaceableName.Length; i++) {
                if (stage.destroyPlaceableName[i] == placeable.NameTag) {
                    world.placeableLayer.RemovePlaceable(placeable, true);
                }
            }

            for (int i = 0; i < stage.hiddenPlaceableName.Length; i++) {
                if (stage.hiddenPlaceableName[i] == placeable.NameTag) {
                    placeable.Hidden = true;
                }
            }

            for (int i = 0; i < stage.shownPlaceableName.Length; i++) {
                if (stage.shownPlaceableName[i] == placeable.NameTag) {
                    placeable.Hidden = false;
                }
            }


            // Each matching placeable spawns its own instance at its middle, offset by half a unit
            // on each axis. The first spawn registers the definition under uniqueName. Instances
            // go into the definition's own list, the same object held in stageEmitters, so
            // destroying by name reaches every instance.
            if(stage.unityParticleEmitter != null) {
                if(stage.unityParticleEmitter.placeableNameTag == placeable.NameTag) {

                    ThreadEvents.Main(delegate {

                        UnityParticleEmitter tempEmitter = null;
                        if (!stageEmitters.TryGetValue(stage.unityParticleEmitter.uniqueName, out tempEmitter)) {
                            stageEmitters.Add(stage.unityParticleEmitter.uniqueName, stage.unityParticleEmitter);
                        }

                        // Resources.Load and Instantiate are Unity calls, hence the main-thread
                        // queue.
                        var prefab = Resources.Load<GameObject>(stage.unityParticleEmitter.unityParticleEmitterPath);
                        var emitter = GameObject.Instantiate<GameObject>(prefab);
                        emitter.transform.position = placeable.Middle + new Vector2(0.5f, 0.5f);

                        stage.unityParticleEmitter.emitters.Add(emitter);

                    }, null);

                    

                }
            }

            
        });


        // Names not in stageEmitters are skipped, and destroyed names leave the map so completion
        // will not destroy them again.
        ThreadEvents.Main(delegate {

            // Destroy emitters after going through all placeables in case someone is an emitter to be destroyed
            for (int i = 0; i < stage.destroyUnityEmitters.Length; i++) {
                UnityParticleEmitter tempEmitter;

                if (!stageEmitters.TryGetValue(stage.destroyUnityEmitters[i], out tempEmitter)) {
                    continue;
                }

                for (int k = 0; k < tempEmitter.emitters.Count; k++) {
                    GameObject.Destroy(tempEmitter.emitters[k]);
                }

                stageEmitters.Remove(stage.destroyUnityEmitters[i]);
            }

        }, null);
        

        if (script != null) {
            script.OnActivateStage(this);
        }

    }


    public void Sleep() {


        if (complete) {
            return;
        }


        if (this.script != null) {
            this.script.OnSleep(this);
        }

        // Sleep conditional
        if (this.conditional != null) {
            this.conditional.OnSleep(this);
        }
    }


    /// <summary>
    /// Only Add writes anything. Order: world ID, data GUID, stage byte, position and size as
    /// ushorts, completion flag, padding to a byte boundary, custom data, script state.
    /// ReceivePacket must read exactly this order, and coordinates outside 0 to 65535 do not fit a
    /// ushort.
    /// </summary>
    public void CreatePacket(SubjectEvent eventType, NetworkEvent evt) {
        switch (eventType) {
            case SubjectEvent.Add:
                evt.message.Write(info.worldID);
                evt.message.Write(data.guid);
                evt.message.Write((byte)stageIndex);
                evt.message.Write((ushort)position.x);
                evt.message.Write((ushort)position.y);
                evt.message.Write((ushort)size.x);
                evt.message.Write((ushort)size.y);
                evt.message.Write(complete);
                evt.message.WritePadBits();

                customData.Send((NetOutgoingMessage)(object)evt.message);

                if (script != null) {
                    script.OnSendStatePacket(this, (NetOutgoingMessage)(object)evt.message);
                }

                break;
        }
    }



    /// <summary>
    /// Add rebuilds a client copy from the CreatePacket layout. If the local database lacks the
    /// GUID or the world ID is unknown, it logs and returns before reading custom data, without
    /// registering the event.
    /// </summary>
    public void ReceivePacket(SubjectEvent eventType, NetworkEvent evt) {
        switch (eventType) {
            case SubjectEvent.Add:

                EdgeDynamicWorld msgWorld = EGame.instance.getWorldByID(evt.message.ReadUInt16()) as EdgeDynamicWorld;
                string _guid = evt.message.ReadString();
                this.stageIndex = evt.message.ReadByte();
                position = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                size = new Point(evt.message.ReadUInt16(), evt.message.ReadUInt16());
                this.complete = evt.message.ReadBoolean();
                evt.message.ReadPadBits();

                

                data = EGame.instance.getDatabase().getTangible<PredefinedEventData>(_guid);

                if (data == null) {
                    Debug.LogError("Failed to add PredefinedEvent -- Database incompatable, PredefinedEvent Data not present in database, " + _guid);
                    return;
                }

                if (msgWorld == null) {
                    Debug.LogError("Failed to add PredefinedEvent -- world could not be found for world ID, " + _guid);
                    return;
                }

                world = msgWorld;


                // Get scripts
                EGame.instance.getPredefinedEventFactory().Create(data.stages[stageIndex].script, out script);
                // Initialize, no need to load new states, scene was activated already to be at this state
                if (script != null) {
                    script.OnInit(this);
                    // Unlike a loaded save, the stage is activated at once so the client's
                    // placeables match the server's current stage.
                    this.DoActivateStage();
                    neverWoke = false;
                }

                // Get new conditional 
                EGame.instance.getPredefinedEventConditionalFactory().Create(data.stages[stageIndex].conditional.script, out conditional);
                // Initialize, no need to load new states, scene was activated already to be at this state
                conditionalMet = false;
                if (conditional != null) {
                    conditional.OnInit(this);
                }


                // Custom data comes before the script state because CreatePacket wrote it first.
                customData.Receive((NetIncomingMessage)(object)evt.message);

                if (script != null) {
                    script.OnReceiveStatePacket(this, (NetIncomingMessage)(object)evt.message);
                }

                // Registering last means the world manager only sees a fully set-up event.
                msgWorld.predefinedEventManager.InsertPredefinedEvent(this);

                break;

            case SubjectEvent.Remove:
                world.predefinedEventManager.RemovePredefinedEvent(this);
                break;

            case SubjectEvent.Message:
                // Every message starts with a PredefinedEventPacket tag byte; tags not listed here
                // are ignored.
                PredefinedEventPacket eventPacket = (PredefinedEventPacket)evt.message.ReadByte();

                switch (eventPacket) {

                    case PredefinedEventPacket.StageMessage:
                        this.OnReceiveStageMessage((NetIncomingMessage)(object)evt.message);
                        break;
                    case PredefinedEventPacket.Stage:
                        // Runs the full local transition, including old-script deactivation and
                        // placeable changes, before applying the server's script state.
                        SetStage(evt.message.ReadByte());

                        if (script != null) {
                            script.OnReceiveStatePacket(this, (NetIncomingMessage)(object)evt.message);
                        }

                        break;

                    case PredefinedEventPacket.UpdateState:
                        if (script != null) {
                            script.OnReceiveStatePacket(this, (NetIncomingMessage)(object)evt.message);
                        }
                        break;
                    case PredefinedEventPacket.Completed:
                        this.SetComplete();
                        break;

                    case PredefinedEventPacket.Conditional:
                        // Passing true lets the client act on the server's notice despite the
                        // client guard.
                        OnStageConditional(true);
                        break;

                    case PredefinedEventPacket.GameEvent:
                        OnGameEventPacket((NetIncomingMessage)(object)evt.message);
                        break;

                }

                break;
        }
    }

    /// <summary>
    /// Logs instead of throwing when no script exists to take the message.
    /// </summary>
    private void OnReceiveStageMessage(NetIncomingMessage msg) {
        if (script != null) {
            script.OnReceiveStageMessage(msg);
        } else {
            Debug.LogError("Cannot find script to retrieve StageMessage from a client, for predefineEvent: " + data.guid);
        }
    }

    public bool OnCheckMarked(IEventMarker marker) {
        return false;
    }


    /// <summary>
    /// Runs once per stage: clients act only when serverRequest is set, and conditionalMet blocks
    /// repeats. Placeables get the conditional's NameTag lists in the same order as stage
    /// activation. Then the script is notified and the server sends a Conditional tag with no
    /// payload. Completion happens only off the client; clients learn of it from the server's
    /// Completed message.
    /// </summary>
    public void OnStageConditional(bool serverRequest = false) {
        if (gc.net.IsClient && !serverRequest) {
            return;
        }

        if (conditionalMet) {
            return;
        }


        conditionalMet = true;

        PredefinedEventConditional condData = GetCurrentStage().conditional;
        // Change out placeable values?
        world.GetPlaceablesInAreaStep(position.x, position.y, size.x, size.y, delegate (Placeable placeable) {


            placeable.OnPredefinedEventStageConditional(this);

            for (int i = 0; i < condData.activatePlaceableName.Length; i++) {
                if (condData.activatePlaceableName[i] == placeable.NameTag) {
                    placeable.OnPredefinedEventActivate(this);
                }
            }

            for (int i = 0; i < condData.deactivatePlaceableName.Length; i++) {
                if (condData.deactivatePlaceableName[i] == placeable.NameTag) {
                    placeable.OnPredefinedEventDeactivate(this);
                }
            }

            for (int i = 0; i < condData.destroyPlaceableName.Length; i++) {
                if (condData.destroyPlaceableName[i] == placeable.NameTag) {
                    world.placeableLayer.RemovePlaceable(placeable, true);
                }
            }

            for (int i = 0; i < condData.hiddenPlaceableName.Length; i++) {
                if (condData.hiddenPlaceableName[i] == placeable.NameTag) {
                    placeable.Hidden = true;
                }
            }

            for (int i = 0; i < condData.shownPlaceableName.Length; i++) {
                if (condData.shownPlaceableName[i] == placeable.NameTag) {
                    placeable.Hidden = false;
                }
            }


        });

        if (this.script != null) {
            this.script.OnConditional(this);
        }


        if (gc.net.IsServer) {
            NetOutgoingMessage msg = gc.net.CreateMessage(0);

            msg.Write((byte)PredefinedEventPacket.Conditional);


            info.SendSubjectMessage(this, false, msg);
        }

        // If should complete predefined event when conditional set, then disengage
        if (condData.completePredefinedEvent && !gc.net.IsClient) {
            SetComplete();
        }
    }


    public void OnDisconnected() {

    }


}
