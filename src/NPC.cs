/*
 * Defines a networked, non-combatant NPC entity built from NPCData. State names pick the sprite
 * sheet, and an optional NPCScript receives activation, anchoring and chat hooks. The server is
 * authoritative for most actions. TeleportIn/Out, visibility, flags, projectiles and beams run
 * locally and, on the server, are also broadcast as NPCMessage packets. OnReceiveMessage decodes
 * those packets and replays the same public method on the receiver, where the IsServer checks stop
 * the message from being sent again. Position, facing, state and animation index are pushed as
 * periodic subject updates. CreatePacket and ReceivePacket must keep identical field order.
 */
using UnityEngine;
using Lidgren.Network;
using System;
using System.Collections.Generic;

public class NPC : ScriptedEntity {
    /// <summary>
    /// Index into NPCData.states. It selects the sheet "Sprites/&lt;sprite&gt;/&lt;state&gt;" and
    /// is sent over the network as a single byte.
    /// </summary>
    private int currentState;
    private Placeable anchor;
    /// <summary>
    /// Interval between server position broadcasts in update.
    /// </summary>
    private Timer updateRate = new Timer(0.16f);
    /// <summary>
    /// Set so the update timer is randomized exactly once, on the first server update.
    /// </summary>
    private bool firstUpdate = true;
    /// <summary>
    /// Named boolean flags. A flag counts as set by being present and is removed when cleared; see
    /// SetFlag.
    /// </summary>
    public CustomData customData = new CustomData();
    private NPCScript npcScript;
    /// <summary>
    /// Conversation marker effect, created once in RefreshAnimationSheet when the NPC has a
    /// conversation.
    /// </summary>
    private AnimationEffect convIcon;
    /// <summary>
    /// Positional copy of anims.Values, so an animation can be sent as a byte index instead of by
    /// name.
    /// </summary>
    private List<Animation> animationsByIndex;
    private Laser laser;
    /// <summary>
    /// Reset by every FireBeam; update hides the laser once it expires.
    /// </summary>
    private Timer laserTimer = new Timer(0.1d);

	/// <summary>
	/// Updates for this NPC are scoped to its sector, and it always uses faction 1.
	/// </summary>
	public NPC( World world, float x, float y, ScriptedEntitySettings settings):base(world,x,y,settings) {
        this.info.networkScope = NetworkScope.Sector;
        this.factionID = 1;
        this.entityTypeID = EntityType.NPC;
	}

	public override byte SubjectTypeID {
        get {
			return (byte)NetSubjects.NPC;
		}
	}

    public int GetStateIndex() {
        return currentState;
    }

    /// <summary>
    /// Changing the index rebuilds the animation sheet, so the index must be a valid position in
    /// states. Passing the current index does nothing, which avoids a rebuild on every received
    /// update packet.
    /// </summary>
    public void SetStateIndex(int index)
    {
        if (currentState == index)
            return;
        this.currentState = index;
        NPCData npcdata = (NPCData)data;
        this.RefreshAnimationSheet ();
    }

    /// <summary>
    /// The script hook runs on every peer. Only the non-client side moves the NPC, because position
    /// otherwise arrives through subject updates.
    /// </summary>
    public void SetAnchor(Placeable anchor)
    {
        this.anchor = anchor;
        //update anchor
        if(npcScript != null)
        npcScript.OnAnchored(anchor);
        if (!ENet.i.IsClient) {
            // Stands the NPC 1.5 units above the anchor's middle. Setting last and zeroing vel
            // makes the move a jump rather than motion, and nav is kept in step.
            this.pos = anchor.Middle + new Vector2(0, -1.5f);
            this.last = pos;
            this.vel = Vector2.zero;
            nav.position = pos;
        }
    }

    public Placeable GetAnchor()
    {
        return this.anchor;
    }

    /// <summary>
    /// Every hit reaches the base handler with the amount forced to 0, so incoming damage values
    /// never reach it.
    /// </summary>
    public override void receiveDamage(DamageType damageType, int amount, Entity from, DamageInfo info = DamageInfo.None, bool send = false) {
        amount = 0;
        base.receiveDamage(damageType, amount, from, info, send);
    }

    /// <summary>
    /// Returns the name at currentState in the data's states array.
    /// </summary>
    public string GetState()
    {
        NPCData npcdata = (NPCData)data;
        return npcdata.states[this.currentState];
    }

	/// <summary>
	/// Searches linearly for the first matching name. An unknown name returns false and leaves the
	/// state untouched. Unlike SetStateIndex, a match always rebuilds the sheet, even when the
	/// state is the same.
	/// </summary>
	public bool SetState(string state) {
        NPCData npcdata = (NPCData)data;
        int index = -1;
        for (int i = 0; i < npcdata.states.Length;i++)
        {
            if (npcdata.states[i] == state)
            {
                index = i;
                break;
            }
        }
        if (index == -1)
            return false;
        this.currentState = index;
        this.RefreshAnimationSheet();
        return true;
	}

	/// <summary>
	/// Rebuilds the sheet and animations for the current state. For example, sprite "guard" with
	/// state "walk" loads "Sprites/guard/walk".
	/// </summary>
	private void RefreshAnimationSheet() {

        NPCData npcdata = (NPCData)this.data;
        this.animSheet = new AnimationSheet( "Sprites/" + npcdata.sprite + "/" + npcdata.states[this.currentState], (int)npcdata.pixelPerFrame.x, (int)npcdata.pixelPerFrame.y, AnimationSheet.WHOLE_ANIMATION);

		// When the data has no animations, anims keeps its old entries, and animationsByIndex
		// below is rebuilt from them.
		if (npcdata.animations != null) {
			this.anims.Clear ();
			foreach (AnimationData anim in npcdata.animations.Values) {
				//default the sheet
                anim.path = animSheet.path;
				Animation animation = new Animation (anim);
				//do we have this name added already?
				if (anims.ContainsKey (anim.info.name)) {
                    Debug.LogError("Spritesheet Animation: " + anim.info.name + " is already present on NPC GUID:" + npcdata.guid);
				} else {
					//add
					anims.Add (anim.info.name, animation);
				}
			}
			// "idle" is checked last, so it wins when both names exist.
			if (anims.ContainsKey("died"))
				currentAnim = anims ["died"];
			if (anims.ContainsKey("idle"))
				currentAnim = anims ["idle"];
			
			//... animation for conversations and such
			if (npcdata.conversationGUID != string.Empty && convIcon == null) {
				convIcon = new AnimationEffect(this.size.x * 0.5f + this.offset.x - 1, this.size.y * 0.5f + this.offset.y - 1, "Sprites/Overworld/iconevent", 32, 32, 0.11f, Animation.ToFrom(0,0), true);
                effects.addEffect(EffectDepth.Last, convIcon);
            }
		}

        // Rebuilt after every refresh, so indices match the current anims order. A receiver can
        // only resolve these indices when its list was built the same way.
        this.animationsByIndex = new List<Animation>(this.anims.Values);
    }

    /// <summary>
    /// Settings must be ScriptedEntitySettings whose data is NPCData, or the casts throw.
    /// </summary>
    public override void LoadSettings(EntitySettings settings)
    {
        this.info.worldID = currentWorld.worldID;
        this.entityTypeID = EntityType.NPC;
        this.factionID = 1;
        ScriptedEntitySettings npcSettings = (ScriptedEntitySettings)settings;
        NPCData npcData = (NPCData)npcSettings.data;
        this.animSheet = new AnimationSheet("Sprites/" + npcData.sprite + "/" + npcData.states[this.currentState], (int)npcData.pixelPerFrame.x, (int)npcData.pixelPerFrame.y, AnimationSheet.WHOLE_ANIMATION);

        if (npcData.animations != null)
        {
            foreach (AnimationData anim in npcData.animations.Values)
            {
                //default the sheet
                anim.path = animSheet.path;
                Animation animation = new Animation(anim);
                //do we have this name added already?
                if (anims.ContainsKey(anim.info.name))
                {
                    Debug.LogError("Spritesheet Animation: " + anim.info.name + " is already present on NPC GUID:" + npcData.guid);
                }
                else
                {
                    //add
                    anims.Add(anim.info.name, animation);
                }
            }
            if (anims.ContainsKey("died"))
                currentAnim = anims["died"];
            if (anims.ContainsKey("idle"))
                currentAnim = anims["idle"];
        }
        // RefreshAnimationSheet clears anims and rebuilds it, so the loop above only matters when
        // base.LoadSettings uses anims.
        base.LoadSettings(settings);

        RefreshAnimationSheet();
        this.mask = CollisionType.A;
        this.checkAgaints = CollisionType.Both;
        this.size = npcData.size;
        this.offset = npcData.offset;
        this.info.worldID = currentWorld.worldID;
        this.name = data.name;
        this.animationsByIndex = new List<Animation>(this.anims.Values);

        //setup the script
        if (script != null)
        {
            // The script is cast directly, so a script that is not an NPCScript throws here.
            this.npcScript = (NPCScript)script;
        }
    }

    /// <summary>
    /// The script's OnActivated runs on every peer. A conversation only starts off-client, and only
    /// when the data names one that exists in the database.
    /// </summary>
    public override void Activate(PlayerEntity activator)
    {
        if (npcScript != null)
            npcScript.OnActivated(activator);
       
        if (gc.net.IsClient)
            return;
        string convuuid = ((NPCData)data).conversationGUID;
        if (convuuid == string.Empty)
            return;
        ConversationData dat = EGame.i.getDatabase().getTangible<ConversationData>(convuuid);
        if (dat == null) {
            Debug.LogError("Couldn't find conversation with UUID " + convuuid);
            return;
        }
        Conversation.Start(dat, activator, this, null);
	}

	public override void fixedUpdate()	{
		base.fixedUpdate ();
    }

    public override void update() {
		base.update ();
        if(this.convIcon != null)
        {
            // Re-centres the conversation marker every frame from the current size and offset.
            this.convIcon.pos = new Vector2(this.size.x * 0.5f + this.offset.x * 0.5f + 0.5f, this.size.y * 0.5f + this.offset.y - 1);
        }

        // Only the server broadcasts position, once each time updateRate expires.
        if (gc.net.IsServer)
        {
            if (this.firstUpdate)
            {
                this.updateRate.randomize();
                this.firstUpdate = false;
            }
            if (this.updateRate.expired())
            {
                this.info.worldID = currentWorld.worldID;
                this.info.position = this.pos;
                this.info.SendSubjectUpdated(this);
                this.updateRate.reset();
            }
        }
        // Hides the beam when FireBeam has not reset laserTimer recently.
        if(laser != null)
        {
            if(laserTimer.expired())
            {
                laser.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Null or empty names are ignored. True stores the flag and false removes it. Only the server
    /// broadcasts the message: string, bool, then padding, read in the same order in
    /// OnReceiveMessage.
    /// </summary>
    public void SetFlag(string flagName, bool value)
    {
        if (flagName == null || flagName == string.Empty)
            return;
        if (value)
            this.customData.set(flagName, true);
        else
        {
            if(this.customData._data.ContainsKey(flagName))
                this.customData._data.Remove(flagName);
        }
        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage(0);
            msg.Write((byte)NPCMessage.SetFlag);
            msg.Write(flagName);
            msg.Write(value);
            msg.WritePadBits();
            this.SendMessage(msg, true);
        }
    }

    /// <summary>
    /// Writes the NPC fields before base.CreatePacket adds its own. ReceivePacket must read them in
    /// this exact order.
    /// </summary>
    public override void CreatePacket(SubjectEvent eventType, NetworkEvent evt) {
		switch (eventType) {
		// Add layout is: uniqueID, worldID, data uniqueID, state as a byte, then customData. Only
		// state indices 0–255 survive the trip.
		case SubjectEvent.Add:
			evt.message.Write (this.info.uniqueID);
			evt.message.Write (this.info.worldID);
            evt.message.Write(this.data.uniqueID);
            evt.message.Write((byte)GetStateIndex());
            this.customData.Send((NetOutgoingMessage)evt.message);
            break;
		// Update layout is: flipX, padding, state byte, animation index byte.
		case SubjectEvent.Update:
            if(this.currentAnim != null)
                evt.message.Write(this.currentAnim.flipX);
            else
                evt.message.Write(false);
            evt.message.WritePadBits ();
            evt.message.Write((byte)GetStateIndex());
            // 255 means no usable animation. For example, if currentAnim is the second entry the
            // byte is 1. If currentAnim is missing from the list, or the list is null, the byte is
            // 255.
            int animIndex = (byte)255;
            if (animationsByIndex != null)
            {
                animIndex = animationsByIndex.IndexOf(currentAnim);
                if (animIndex == -1)
                    animIndex = 255;
            }
            evt.message.Write((byte)animIndex);
            break;
		}
		base.CreatePacket (eventType, evt);
	}

	/// <summary>
	/// Mirrors CreatePacket's field order before handing the message to the base class.
	/// </summary>
	public override void ReceivePacket(SubjectEvent eventType, NetworkEvent evt) {
		switch (eventType) {
		case SubjectEvent.Add:
            this.info.uniqueID = evt.message.ReadUInt16();
            this.currentWorld = EGame.i.getWorldByID (evt.message.ReadUInt16 ()); //from sector we're in
            NPCData data = EGame.i.getDatabase().getTangible<NPCData>(evt.message.ReadUInt32());
            // The state is read before settings load, because LoadSettings builds the sheet from
            // currentState and the state is applied only afterwards.
            int stateKeyFrame = (int)evt.message.ReadByte();
            this.customData.Receive((NetIncomingMessage)evt.message);

            // An unknown data ID leaves the NPC unloaded and never added to the world, although
            // its fields were already consumed.
            if (data != null)
            {
                LoadSettings(new ScriptedEntitySettings() { data = data,
                    script = EGame.i.getNPCFactory().CreateScriptBehaviour(data.behaviour) });
                // Applying the state after LoadSettings rebuilds the sheet when the received state
                // differs from the default index.
                SetStateIndex(stateKeyFrame);
                this.currentWorld.deferredAdd(this);
            }
			break;
		case SubjectEvent.Remove:
            this.currentWorld.deferredRemove(this);
            break;
		case SubjectEvent.Update:
                // The flip is applied to the animation active before this packet's index is
                // applied.
                bool flipx = evt.message.ReadBoolean();
                evt.message.ReadPadBits();
                if (this.currentAnim != null)
                {
                    this.currentAnim.flipX = flipx;
                }
            this.SetStateIndex((int)evt.message.ReadByte());
            int animIndex = (int)evt.message.ReadByte();
            // 255 leaves currentAnim unchanged, and an index past the local list is ignored.
            if (animIndex != 255)
            {
                if (animationsByIndex != null && animIndex < animationsByIndex.Count)
                {
                    currentAnim = animationsByIndex[animIndex];
                }
            }
            break;
		}
		base.ReceivePacket(eventType, evt);
	}

    /// <summary>
    /// Does nothing when the NPC has no script.
    /// </summary>
    public void ActivateSpecial(string option, PlayerEntity player) {
        if(this.npcScript != null)
        {
            this.npcScript.ActivateSpecial(option,player);
        }
    }

    public override string GetHoverText()
    {
       return this.data.name ;
    }


    /// <summary>
    /// The server only broadcasts. Clients, whether called directly or through OnReceiveMessage,
    /// play the 9-frame effect at the NPC's position. TeleportOut behaves the same way.
    /// </summary>
    public void TeleportIn() {
        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage(0);
            msg.Write((byte)NPCMessage.TeleportIn);
            this.SendMessage(msg, true);
        }
        else
        {
            AnimationEffect fx = new AnimationEffect(this.pos.x + 0.5f, this.pos.y, "Sprites/Teleport/teleport_in_spawn_32px", 160, 160, 0.08f, new int[] {
            0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
            EOSWorld.spriteEffects.addEffect(EffectDepth.Last, fx);
        }
    }

    public void TeleportOut() {
        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage(0);
            msg.Write((byte)NPCMessage.TeleportOut);
            this.SendMessage(msg, true);
        }
        else
        {
            AnimationEffect fx = new AnimationEffect(this.pos.x + 0.5f, this.pos.y, "Sprites/Teleport/teleport_out_despawn_32px", 160, 160, 0.08f, new int[] {
            0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
            EOSWorld.spriteEffects.addEffect(EffectDepth.Last, fx);
        }
    }

    /// <summary>
    /// Both sides restore visibility and collision, and the server also broadcasts the change.
    /// GoInvisible clears both collision masks the same way.
    /// </summary>
    public void GoVisible()
    {
        this.visible = true;
        this.mask = CollisionType.A;
        this.checkAgaints = CollisionType.Both;
        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage(0);
            msg.Write((byte)NPCMessage.Visible);
            this.SendMessage(msg, true);
        }
    }

    public void GoInvisible()
    {
        this.visible = false;
        this.mask = CollisionType.None;
        this.checkAgaints = CollisionType.None;
        if (gc.net.IsServer)
        {
            var msg = gc.net.CreateMessage(0);
            msg.Write((byte)NPCMessage.Invisible);
            this.SendMessage(msg, true);
        }
    }

    /// <summary>
    /// Builds and spawns a projectile locally. On the server it also broadcasts the spawn, so
    /// clients rebuild it via OnReceiveMessage.
    /// </summary>
    public void FireProjectile(ProjectileData projdata, ProjectileConfig projectileConfig)
    {
        //data
        NPCData npcData = (NPCData)this.data;
        // Rescales the direction to fireSpeed and mutates the caller's config. For example, (3,4)
        // at speed 10 becomes (6,8).
        if (projectileConfig.fireSpeed > 0f)
        {
            projectileConfig.muzzleForward = projectileConfig.muzzleForward.normalized * projectileConfig.fireSpeed;
        }

        nProjectileConfiguration configv1 = new nProjectileConfiguration();
        configv1.spriteSheet = projdata.sprite;
        configv1.animFrames = projdata.animFrames;
        configv1.damageType = DamageType.Kinetic;
        configv1.size = projdata.colliderSize;
        configv1.knockBackStrength = 10;
        configv1.impactSprite = projdata.impactFX;
        configv1.impactFrameCount = projdata.impactFrames;
        configv1.impactFps = 0.05f;
        configv1.impactSound = projdata.impactSound;
        configv1.impactSpritePixelSize = projdata.baseImpactSize;
        configv1.inhertOwnerVelocity = projdata.inheritOwnerVelocity;
        configv1.destoryOnTerrainCollide = projdata.killOnTerrainCollide;

        configv1.lightBrightness = projectileConfig.brightness;
        configv1.lightRadius = projectileConfig.lightRadius;

        // Damage grows with height. For example, attackDamage 100 at pos.y 50 in a world of height
        // 100 gives 100 + 150 = 250. It ranges from 1x at y=0 to 4x at the top.
        configv1.healthDamageAmount = (int)(npcData.attackDamage + ((3.0f * (float)npcData.attackDamage * pos.y) / currentWorld.height));
        //create the projectile base
        var target = nProjectile.CreateProjectile(
               projectileConfig.position, projectileConfig.muzzleForward, projectileConfig.maxLifeTime, this, configv1, EOSWorld);
        // The projectile is forced to faction 1, like the NPC.
        target.factionID = 1;

        target.bounciness = projdata.bounciness;
        target.minBouceVelocity = projdata.minBounceVelocity;
        target.gravityFactor = projdata.gravityFactor;
        //send to others
        if(gc.net.IsServer)
        {
             // Message layout has optional fields, and the reader in OnReceiveMessage must apply
             // the same conditions.
             var msg = gc.net.CreateMessage(0);
            msg.Write((byte)NPCMessage.Projectile);
            msg.Write(projdata.uniqueID);
            msg.Write(projectileConfig.position.x);
            msg.Write(projectileConfig.position.y);
            msg.Write(projectileConfig.muzzleForward.x);
            msg.Write(projectileConfig.muzzleForward.y);
            msg.Write(projectileConfig.brightness);
            // lightRadius is sent only for nonzero brightness.
            if (projectileConfig.brightness != 0f)
                msg.Write(projectileConfig.lightRadius);
            msg.Write((byte)projectileConfig.maxLifeTime);
            msg.Write((ushort)projectileConfig.damageRange);
            // AoEDamage is sent only for a nonzero damageRange.
            if (projectileConfig.damageRange != 0)
                msg.Write((ushort)projectileConfig.AoEDamage);
            // A target ID of 0 stands for no target or a killed target.
            if (projectileConfig.target != null && !projectileConfig.target._killed)
                msg.Write(((INetworkSubject)projectileConfig.target).info.uniqueID);
            else
                msg.Write((ushort)0);
            msg.Write((ushort)projectileConfig.tileDamage);
            this.SendMessage(msg, true);
        }
    }

    /// <summary>
    /// Missing, killed or zero-health targets are skipped. The laser is created lazily from the
    /// data's "laser" custom string. An empty string means this NPC cannot fire beams.
    /// </summary>
    public void FireBeam(Vector2 startPos, EoSEntity target) {
        if (target == null || target._killed || target.health == 0)
            return;
        if(laser == null)
        {
            string laserGUID = data.GetCustomString("laser");
            if(laserGUID != string.Empty)
            {
                laser = EOSWorld.laserManager.AddLaser(EGame.i.getDatabase().getTangible<LaserData>(laserGUID));
            }
        }

        if (laser == null)
            return;
        laserTimer.reset();
        // Aims at the target's centre: pos plus half its size.
        Vector2 targetPos = target.pos + target.size / 2f;
            this.laser.SetPosition(startPos.x, startPos.y, targetPos.x, targetPos.y);
            this.laser.SetVisible(true);
            this.laser.SetEndHit(true);
            if (gc.net.IsServer)
            {
                var msg = gc.net.CreateMessage(0);
                msg.Write((byte)NPCMessage.FireBeam);
                if (target == null)
                    msg.Write((ushort)0);
                else
                    msg.Write(target.info.uniqueID);
                msg.Write(startPos.x);
                msg.Write(startPos.y);
                SendMessage(msg, true);
            }

            // Damage is applied only off-client, with the same height scaling as FireProjectile,
            // as Thermal damage.
            if (!gc.net.IsClient)
            {
                NPCData npcData = (NPCData)this.data;
                target.receiveDamage(DamageType.Thermal, (int)(npcData.attackDamage + ((3.0f * (float)npcData.attackDamage * pos.y) / currentWorld.height)), this, DamageInfo.None, true);
            }
    }

    /// <summary>
    /// Sends the chat index to the other peers without calling DoChat locally. It is sent whether
    /// or not this side is the server.
    /// </summary>
    public void SendDoChat(int whichChat)
    {
        var msg = gc.net.CreateMessage(0);
        msg.Write((byte)NPCMessage.ChatInternal);
        msg.Write(whichChat);
        this.SendMessage(msg, true);
    }

    /// <summary>
    /// The message type byte is read after the base class has handled the message.
    /// </summary>
    public override void OnReceiveMessage(NetIncomingMessage msg) {
        base.OnReceiveMessage(msg);
        NPCMessage message = (NPCMessage)msg.ReadByte();
        switch (message)
        {
            // Calls SetFlag locally. On a client it does not send the message again.
            case NPCMessage.SetFlag:
                this.SetFlag(msg.ReadString(),msg.ReadBoolean());
                msg.ReadPadBits();
                break;
            case NPCMessage.TeleportIn:
                this.TeleportIn();
                break;
            case NPCMessage.TeleportOut:
                this.TeleportOut();
                break;
            case NPCMessage.Visible:
                this.GoVisible();
                break;
            case NPCMessage.Invisible:
                this.GoInvisible();
                break;
            case NPCMessage.ChatInternal:
                int whichChat = msg.ReadInt32();
                if (npcScript != null)
                    npcScript.DoChat(whichChat);
                break;
            case NPCMessage.Projectile:
                ProjectileData projdata = EGame.i.getDatabase().getTangible<ProjectileData>(msg.ReadUInt32()); ;
                Vector2 pos = new Vector2(msg.ReadFloat(), msg.ReadFloat());
                Vector2 dir = new Vector2(msg.ReadFloat(), msg.ReadFloat());
                float brightness = msg.ReadFloat();
                float lightRadius = 0;
                // These conditional reads mirror the writes in FireProjectile.
                if (brightness != 0.0f)
                {
                    lightRadius = msg.ReadFloat();
                }
                int maxLifeTime = msg.ReadByte();
                int damageRange = msg.ReadInt16();
                int AoEDamage = 0;
                if (damageRange != 0)
                {
                    AoEDamage = msg.ReadInt16();
                }

                ushort targetUniqueID = msg.ReadUInt16();

                IAggroTarget targed;
                // A target ID of 0, or a subject that is not an IAggroTarget, leaves the
                // projectile without a target.
                if (targetUniqueID == 0)
                    targed = null;
                else
                    targed = gc.net.GetNetworkSubject(targetUniqueID) as IAggroTarget;
                Entity ent = null;
                if (targed != null)
                    ent = (Entity)targed;

                int tileDamage = msg.ReadInt16();

                ProjectileConfig projectileConfig = new ProjectileConfig()
                {
                    position = pos,
                    muzzleForward = dir,
                    brightness = brightness,
                    lightRadius = lightRadius,
                    maxLifeTime = maxLifeTime,
                    damageRange = damageRange,
                    AoEDamage = AoEDamage,
                    target = ent,
                    tileDamage = tileDamage
                };

                FireProjectile(projdata, projectileConfig);
                break;
            case NPCMessage.FireBeam:
                ushort targetID = msg.ReadUInt16();
                EoSEntity etarget = null;
                // A non-zero ID is cast directly to EoSEntity. ID 0 gives null, so FireBeam
                // returns immediately.
                if(targetID != 0)
                    etarget = (EoSEntity)gc.net.GetNetworkSubject(targetID);
                Vector2 startPos = Vector2.zero;
                startPos.x = msg.ReadFloat();
                startPos.y = msg.ReadFloat();

                FireBeam(startPos, etarget);
                break;

        }
    }
}
