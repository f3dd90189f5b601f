/*
 * A falling, bouncing entity that a player deploys; when it first lands during "open" it stops,
 * plays "close", and once that reaches its last frame it switches to "idle" and sets deployed.
 * LoadSettings builds the sprite sheet and the named animations from DeployableData, then fixes
 * their order in animationsByIndex so the current animation can travel over the network as a
 * single byte. On the server, update sends a subject update each time the 0.1 timer expires, and
 * ReceivePacket applies it on clients. An Add packet rebuilds the entity from database data plus a
 * behaviour script from the deployable factory, and behaviour scripts talk through messages tagged
 * BehaviourMsg.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

public class Deployable : ScriptedEntity
{
	/// <summary>
	/// Set by LoadSettings from the base data; null before that.
	/// </summary>
	private DeployableData deployableData;
	/// <summary>
	/// Hidden at full health; its frame is set by receiveRepair.
	/// </summary>
	private AnimationEffect healthBar;
	public bool deployed;	// only continue once in the ground
	
	public Vector2 deployVector;
	public PlayerEntity deployer;

	//--server
	private Timer updateRate = new Timer(0.1f);
	private System.Random rand = new System.Random();
	//--

	// animation index can only be send as a byte, so this list was added
	private List<Animation> animationsByIndex;	
	/// <summary>
	/// Position of currentAnim in animationsByIndex; this is the byte written in Update packets.
	/// </summary>
	private int currentAnimationIndex;

	/// <summary>
	/// Sent as the subject's network uid, with 0 meaning none.
	/// </summary>
	public Entity mostHated;
	
	public Deployable( World world, float x, float y, EntitySettings settings ) : base( world, x, y, settings ) 
	{
		info.networkScope = NetworkScope.Sector;
		factionID = (int)Faction.Player;	
		entityTypeID = (int)EntityType.Deployable;
	}

	public override byte SubjectTypeID {
		get { return (byte)NetSubjects.Deployable; }
	}

	/// <summary>
	/// Ordinary heals are ignored; repairs go through receiveRepair, which calls the base heal
	/// directly.
	/// </summary>
	public override void receiveHeal(int amount, Entity from)
	{
		// blocked
	}
	
	public override void LoadSettings( EntitySettings settings )
	{
		base.LoadSettings(settings);

		// default additional shared animations
		healthBar = new AnimationEffect(0.5f,-1,"HealthBars", 64, 12, 0.11f, new int[]{10,0,1,2,3,4,5,6,7,8,9}, true);
		healthBar.visible = false;
		effects.addEffect(EffectDepth.Last, healthBar);
				
		// Assumes the settings data is DeployableData; the cast throws otherwise.
		deployableData = (DeployableData)data;
		animSheet = new AnimationSheet("sprites/deployables/"+deployableData.sprite, (int)deployableData.pixelPerFrame.x, (int)deployableData.pixelPerFrame.y , AnimationSheet.FILE_ONS);
		if (deployableData.animations != null)
		{
			foreach(AnimationData animdata in deployableData.animations.Values)
			{
				animdata.path = animSheet.path;
				Animation anim = new Animation(animdata);
				this.anims.Add(animdata.info.name, anim);
			}
		}

		// Without all three animations loading stops here, so physics, size, faction and
		// animationsByIndex keep their earlier values.
		if (!anims.ContainsKey("open") || !anims.ContainsKey("close") || !anims.ContainsKey("idle"))
		{
			Debug.LogError("This Deploayble is missing animations open, close or idle!" + deployableData.guid);
			return;
		}

		SetAnimation("open");
		gravityFactor = 1.0f;

		bounciness = 0.6f;
		minBouceVelocity = 0.1f;
		size = deployableData.size;
		offset = deployableData.offset;

		if (deployableData.enemyFaction)
			factionID = (int)Faction.Enemy;

		// The receiver resolves a sent index against its own list, so it must build the list the
		// same way from the same data.
		animationsByIndex = new List<Animation>(anims.Values);
	}

	public override void collideTerrain (TraceResult trace)
	{
		// Only ground contact while still "open" counts; later bounces, once "close" or "idle" is
		// playing, change nothing here.
		if (trace.collision.y && currentAnim == anims["open"])
		{
			SetAnimation("close");
			currentAnim.rewind();
			vel.x = 0;			
			vel.y = 0;
			accel.x = 0;			
			accel.y = 0;		
			if (deployableData.landSound != string.Empty)
				gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(deployableData.landSound), pos);
		}
		
		base.collideTerrain(trace);
	}

	public override void update()
	{
		// "idle" and deployed follow only after "close" shows its last frame.
		if (currentAnim == anims["close"] && currentAnim.frame == currentAnim.sequence.Length -1)
		{
			SetAnimation("idle");
			deployed = true;
		}
		
		// A width of 0 means frame size isn't computed yet; once the image loads, frame size is
		// the image size divided by the frame counts, e.g. 256 px over 4 columns gives 64.
		if (animSheet.image.loaded && animSheet.width == 0)
		{
			animSheet.width = animSheet.image.width / (int)deployableData.animFrames.x;
			animSheet.height = animSheet.image.height / (int)deployableData.animFrames.y;
		}
		
		base.update();

		//--server
		if (gc.net.IsServer && updateRate.expired())
		{
			info.position = pos;
			info.SendSubjectUpdated(this);
			updateRate.reset();
		}
	}

	public override void kill ()
	{
		// Unregistered from networking before the base kill runs.
		ENet.i.UnregisterSubject(this);
		base.kill ();
	}
	
	public override void draw()
	{
		base.draw();
	}

	public void receiveRepair(int amount, Entity from)
	{
		base.receiveHeal (amount,from);

		// Frame is ceil(health/maxHealth × 10), e.g. 13/25 gives 5.2, so frame 6; the bar shows
		// only while health is below max.
		healthBar.setFrame(Mathf.CeilToInt(((float)health/(float)maxHealth)*10));
		healthBar.visible = ! (health == maxHealth);
	}


	public override void CreatePacket (SubjectEvent eventType, NetworkEvent evt)
	{
		switch (eventType)
		{
			// Add layout: world id, then the data's unique id, read back in the same order by
			// ReceivePacket.
			case SubjectEvent.Add: //--server -> client
				evt.message.Write(info.worldID);
				evt.message.Write(data.uniqueID);
				break;
			case SubjectEvent.Update: //--server -> but can be send to clients as well
				// The value 255 marks no animation, so only indices below 255 can be sent.
				if (currentAnim == null)
				{
					// '255' for no anim
					evt.message.Write((byte)255);
				}
				else
				{
					evt.message.Write((byte)currentAnimationIndex);
				}
				// mostHated must be an INetworkSubject for its uid to be written.
				if (mostHated != null)
					evt.message.Write((mostHated as INetworkSubject).info.uniqueID);
				else
					evt.message.Write((UInt16)0);
				evt.message.Write(rotation);
				break;
		}

		// Base fields follow these, so ReceivePacket must read this part first.
		base.CreatePacket(eventType, evt);
	}
	
	public override void ReceivePacket (SubjectEvent eventType, NetworkEvent evt)
	{
		switch (eventType)
		{
		case SubjectEvent.Add:
			// Reads world id then data id, mirroring CreatePacket.
			currentWorld = EGame.i.getWorldByID(evt.message.ReadUInt16());
			DeployableData deployableData = EGame.i.getDatabase().getTangible<DeployableData>(evt.message.ReadUInt32());
			if (deployableData != null)
			{
				// The entity is added to the world only if the data id is found.
				LoadSettings(new ScriptedEntitySettings(){data=deployableData,script=EGame.i.getDeployableFactory().CreateScriptBehaviour(deployableData.behaviour)});
				currentWorld.deferredAdd(this);
			}
			break;
		case SubjectEvent.Remove:
			currentWorld.deferredRemove(this);
			break;
		case SubjectEvent.Update:
			int animationIndex = evt.message.ReadByte();
			// 255 leaves the current animation as it is.
			if (animationIndex != 255)
			{
				SetAnimation(animationIndex);
			}
			UInt16 nearestEnemyUID = evt.message.ReadUInt16();
			// A uid of 0 keeps the previous mostHated rather than clearing it.
			if (nearestEnemyUID != 0)
			{
				mostHated = gc.net.GetNetworkSubject(nearestEnemyUID) as Entity;
			}
			rotation = evt.message.ReadFloat();
			break;
		}
		
		base.ReceivePacket (eventType, evt);
	}

	public void SendMessage(NetOutgoingMessage msg, bool replicated)
	{
		// Wraps the behaviour's message behind a BehaviourMsg tag, which OnReceiveMessage strips
		// before passing the rest to the script.
		NetOutgoingMessage announceMsg = ENet.i.CreateMessage((int)NetMessageType.ReceiveData);
		announceMsg.Write((byte)DeployableMsgType.BehaviourMsg);
		announceMsg.Write(msg);
		base.SendMessage(announceMsg,replicated);
	}

	public override void OnReceiveMessage (NetIncomingMessage msg)
	{
		// Tags other than BehaviourMsg are ignored.
		DeployableMsgType msgType = (DeployableMsgType)msg.ReadByte();
		switch (msgType)
		{
		case DeployableMsgType.BehaviourMsg: //--server
			if (script != null) // just to be sure not a cascading error
				script.OnReceiveMessage(msg);
			break;
		}		
	}

	/// <summary>
	/// Unknown or empty names do nothing; reselecting the current animation leaves it playing,
	/// while a new one is rewound unless its stop flag is set.
	/// </summary>
	public void SetAnimation(string animationName)
	{
		if (animationName == string.Empty)
			return;
			
		if (!anims.ContainsKey(animationName) || anims[animationName] == null) return;
		
		Animation newAnim = anims[animationName];
		
		if (animationsByIndex == null)
		{
			animationsByIndex = new List<Animation>(anims.Values);
			if (animationsByIndex == null)
			{
				return;
			}
		}
		
		// If the animation isn't in the list, the list is rebuilt and this call switches nothing.
		if (!animationsByIndex.Contains(newAnim))
		{
			animationsByIndex = new List<Animation>(anims.Values);
			return;
		}

		currentAnimationIndex = animationsByIndex.IndexOf(newAnim);
		if (currentAnim != newAnim)
		{
			if (!newAnim.stop)
				newAnim.rewind();
			currentAnim = newAnim;
		}
	}

	/// <summary>
	/// Used for network updates: indices outside the list are ignored and the new animation is not
	/// rewound.
	/// </summary>
	private void SetAnimation(int animationIndex)
	{
		if (animationsByIndex == null)
		{
			return;
		}

		if (animationIndex >= animationsByIndex.Count)
		{
			return;
		}
		
		Animation newAnim = animationsByIndex[animationIndex];

		if (currentAnim != newAnim)
		{
			currentAnim = newAnim;
			currentAnimationIndex = animationIndex;
		}
	}
	
	public void FireProjectile(ProjectileData projdata, ProjectileConfig projectileConfig)
	{
		//--init projectiles with FireSpeed instead of force
		if (projectileConfig.fireSpeed > 0)
		{
			projectileConfig.muzzleForward = projectileConfig.muzzleForward.normalized * projectileConfig.fireSpeed;
		}

		nProjectileConfiguration projConfig = new nProjectileConfiguration();
		projConfig.spriteSheet = projdata.sprite;
		projConfig.animFrames = projdata.animFrames;
		projConfig.damageType = DamageType.Kinetic;
		projConfig.size = projdata.colliderSize;
		projConfig.knockBackStrength = 10;
		projConfig.impactSprite = projdata.impactFX;
		projConfig.impactFrameCount = projdata.impactFrames;
		projConfig.impactFps = 0.05f;
		projConfig.impactSound = projdata.impactSound;
		projConfig.impactSpritePixelSize = projdata.baseImpactSize;
		projConfig.inhertOwnerVelocity = projdata.inheritOwnerVelocity;
		// Damage comes from the deployable's data, not the projectile's, rolled between minDamage
		// and maxDamage.
		projConfig.healthDamageAmount = rand.Range(deployableData.minDamage,deployableData.maxDamage); //damage
		projConfig.destoryOnTerrainCollide = projdata.killOnTerrainCollide;
		projConfig.lightBrightness = projectileConfig.brightness;
		projConfig.lightRadius = projectileConfig.lightRadius;
		projConfig.areaRange = projectileConfig.damageRange;
		projConfig.areaHealthDamage = projectileConfig.AoEDamage;
		projConfig.tileDamage = projectileConfig.tileDamage;
	
		
		nProjectile proj = nProjectile.CreateProjectile(
			projectileConfig.position,
			projectileConfig.muzzleForward,
			projectileConfig.maxLifeTime,
			this,
			projConfig,
			this.EOSWorld);
		
		// The projectile takes the deployable's faction.
		proj.factionID = factionID;
		proj.bounciness = projdata.bounciness;
		proj.minBouceVelocity = projdata.minBounceVelocity;
		proj.gravityFactor = projdata.gravityFactor;
		
		proj.customEntity = projectileConfig.target;
	}
}
