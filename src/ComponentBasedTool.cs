/*
 * Runs a weapon-like tool whose stats, parts and behaviour come from the owning item's customData
 * and from the ToolComponent objects it lists. OnEquip sets things up in this order: damage type,
 * stats and timers, components, random seed, renderer parts, shell particles, crosshair, UI and
 * ammo-cache subscription. OnUpdate runs each frame. It moves the crosshair, forwards update and
 * trigger input to every equipped component, calls the virtual Fire whenever the fire timer has
 * expired and no reload is running, and completes reloads when the reload timer expires. Loaded
 * rounds are stored on the item under LoadedAmmo, while reserve ammo comes from a player's ammo
 * cache. CheckAmmoEnergy and CreateProjectile are the helpers for firing.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using LitJson;
using JSTools = Jurassic;
using JSLibrary = Jurassic.Library;

[FactoryAttribute("Tools", "ComponentBasedTool")]
public class ComponentBasedTool : Tool
{
    public ComponentBasedTool()
    {
    }

	/// <summary>
	/// CreateComponents fills this with one slot per ComponentCount. A slot whose GUID or rank key
	/// is missing stays null, so every loop over it skips nulls.
	/// </summary>
	public ToolComponent[] components;
	
	public DamageType defaultDamageType = DamageType.Kinetic;
	/// <summary>
	/// Indexed by casting a DamageType to int. CollectStats writes only the defaultDamageType slot,
	/// and GetDefaultDamage reads it back. With five slots, only DamageType values 0 to 4 are valid
	/// indexes.
	/// </summary>
	public int[] DamageByType = new int[5];
	
	public ToolStats stats = new ToolStats();
	
	public ScriptedEntitySettings projectileSettings = 
		new ScriptedEntitySettings{
		mask = CollisionType.A,
		checkAgaints = CollisionType.Both
		};

	
	protected int clipRemaining;
	/// <summary>
	/// Set by OnReload and cleared when OnUpdate sees reloadTime expire, or by OnUnequip. While it
	/// is set, OnReload ignores new requests and holding fire does not shoot.
	/// </summary>
	protected bool reloading;
	/// <summary>
	/// Read by CollectStats from the ProjectileGUID key. CreateProjectile looks up ProjectileData
	/// with it and gives up with null when the lookup yields null.
	/// </summary>
	protected string projectileGUID;
	/// <summary>
	/// Each successful shot in CheckAmmoEnergy adds this to the owner's velocity along the unit
	/// direction from muzzle to owner. A value of 0 leaves velocity unchanged.
	/// </summary>
	public float KnockBack = 0;
	
	/// <summary>
	/// Holds the per-tool data each built component was equipped with. Every forwarding loop calls
	/// a component only when it has an entry here, and OnUnequip empties it.
	/// </summary>
	public Dictionary<ToolComponent,ToolComponentData> toolRank = new Dictionary<ToolComponent, ToolComponentData>();
	/// <summary>
	/// Gap between shots. It is set to fireRate, multiplied by FireRateModifier for the local
	/// player, both at equip and after each Fire. OnUpdate fires only once it has expired.
	/// </summary>
	protected Timer fireTime = new Timer(0);
	protected Timer reloadTime = new Timer(0);
	/// <summary>
	/// Multiplies the muzzle direction in CreateProjectile, so the starting velocity is 40 times
	/// the forward vector.
	/// </summary>
	protected float projectileVelocity = 40;
	/// <summary>
	/// A single object reused for every shot. CreateProjectile overwrites its sprite, frames,
	/// damage, size and impact fields from ProjectileData each time, so only values it never
	/// touches, such as fps, survive from this initializer.
	/// </summary>
	public nProjectileConfiguration projectileConfig = new nProjectileConfiguration
	{
		spriteSheet = "Jetpac_04Fx2",
		animFrames = new Vector2(2,2),
		fps = 0.11f,
	};
	
	/// <summary>
	/// Loaded rounds removed by each consumeAmmo. It is also the reserve that getOwnerAmmoCount
	/// must reach for OnReload or CheckAmmoEnergy to start a reload.
	/// </summary>
	protected int ammoPerShot = 1;
	public bool projectileTerrainKill = true;
	public bool projectileCheckKill = true;
	public bool projectileCheckDamage = true;

	/// <summary>
	/// Looping reload sound. ReloadSound starts it only when none exists, OnUpdate keeps it at the
	/// owner's position, and reload completion, OnUnequip and OnExit stop it and set it back to
	/// null.
	/// </summary>
	private SoundInstance ReloadingLoop;
	/// <summary>
	/// When a shot plays two or three sounds, only the last one started is kept here.
	/// </summary>
	private SoundInstance ShotFire;
	
	/// <summary>
	/// OnReload applies the ReloadPenalty effect only while this is true. CheckAmmoEnergy sets it
	/// false just before an automatic reload. The next OnReload then skips the penalty and sets it
	/// back to true.
	/// </summary>
	public bool manuallyReloaded = true;
	public float projectileLifeTime = 1;

	/// <summary>
	/// shellParticleData is fetched in OnEquip. CheckAmmoEnergy rewrites its spawnDirection on each
	/// shot from the vector between ejector and muzzle.
	/// </summary>
	public EParticleEmitter		shellParticle;
	public ParticleEmitterData	shellParticleData;	
	
	public Timer shellTimer = new Timer(1);
	public Queue<EParticleEmitter> particleQueue = new Queue<EParticleEmitter>();
	public bool queEmitter = true;

	//authorities
	private string StoredComponentSound = string.Empty;
	/// <summary>
	/// Together with the AoE pair below, these hold the power and sound of the strongest component
	/// seen by CreateComponents. They start at 0 and empty, so only a power above 0 sets a sound.
	/// </summary>
	private int StoredComponentPower = 0;
	private string StoredAoEComponentSound = string.Empty;
	private int StoredAoEComponentPower = 0;
	/// <summary>
	/// A successful shot clears this. OnUpdate sets it again right after PlayEndSound, so the end
	/// sound plays once per burst after firing stops.
	/// </summary>
	protected bool endShotLock = true;
	/// <summary>
	/// True only after a shot in CheckAmmoEnergy succeeded, and cleared whenever the left trigger
	/// is up. Together with endShotLock it decides when the end sound plays.
	/// </summary>
	protected bool isFiring = false;
	protected ToolGroupData toolGroupData = null;
	
	//visuals
	private AnimationEffect crosshair;
	/// <summary>
	/// Non-null once a reload animation has been created. OnUnequip uses that to remove
	/// ReloadPenalty and hide the animation.
	/// </summary>
	private AnimationEffect reloadEffect;
	
	//consistency through random
	private System.Random seededRandom;
	/// <summary>
	/// Unseeded, so machine-gun muzzle jitter varies between runs. Part choice, flash brightness
	/// and damage rolls instead draw from seededRandom, which is seeded from the item's RandomSeed
	/// when that is non-zero.
	/// </summary>
	protected System.Random muzzleRandom = new System.Random();
	
	/// <summary>
	/// Read from the data's custom "gravity" float in OnEquip and copied onto every projectile.
	/// </summary>
	public float gravityFactor;

	/// <summary>
	/// These static emitter settings are shared by all instances and reloaded on every OnEquip.
	/// HitTile returns early while hitEmitterData is null.
	/// </summary>
	private static ParticleEmitterData hitTileEmitterData;
	private static ParticleEmitterData hitEmitterData;
	
	
	/// <summary>
	/// Reads ComponentCount, then for each index i reads the keys "iComponentGUID" and
	/// "iComponentRank", for example "0ComponentGUID", and resolves the GUID through the tool
	/// component factory. Each built component gets a ToolComponentData holding this tool, its rank
	/// and the owner. It is recorded in toolRank and then told OnEquipped. It also tracks the
	/// strongest component sound and the strongest AoE sound.
	/// </summary>
	private void CreateComponents()
	{
		int componentCount = 0;
		item.customData.get<int>("ComponentCount",out componentCount);
		
		components = new ToolComponent[componentCount];
	
		for (int i = 0; i < componentCount; i ++)
		{
			string guid = null;
			int rank = 0;
			if (!item.customData.get<string>(i+"ComponentGUID",out guid))
				continue;
				
			if (!item.customData.get<int>(i+"ComponentRank",out rank))
				continue;
			
			components[i] = EGame.i.getToolComponentFactory()[guid];
			
			ToolComponentData data = new ToolComponentData();
			data.tool = this;
			data.rank = rank;
			data.owner = owner;
			
			// The strict less-than keeps the first of equally strong components. With powers 2, 5,
			// 5 the sound comes from index 1.
			if (StoredComponentPower < components[i].getComponentEffectPower())
			{
				StoredComponentPower = components[i].getComponentEffectPower();
				StoredComponentSound = components[i].getComponentSound();
			}
			
			if (StoredAoEComponentPower < components[i].getAoEComponentEffectPower())
			{
				StoredAoEComponentPower = components[i].getAoEComponentEffectPower();
				StoredAoEComponentSound = components[i].getAoEComponentSound();
			}
			
			// Dictionary.Add throws ArgumentException if this component instance is already a key.
			toolRank.Add(components[i],data);
			
			// Called only after the toolRank entry exists, so the component is already reachable
			// through the forwarding loops.
			components[i].OnEquipped(data);
		}
		
	}
	
	/// <summary>
	/// Reads the loaded round count stored on the item, not on this tool object.
	/// </summary>
	public int getLoadedAmmo()
	{
		int ammo = 0;
		item.customData.get<int>("LoadedAmmo",out ammo);
		return ammo;
	}
	
	/// <summary>
	/// Does nothing unless the owner is in the world currently being run. It plays the start sound
	/// on every call, and starts the loop only when none is active and reloadLoopSound is
	/// non-empty.
	/// </summary>
	public void ReloadSound()
	{
		if (owner.currentWorld == EGame.i.currentWorld)
		{
			SoundData ReloadStart = EGame.i.getDatabase().getTangible<SoundData>(data.reloadStartSound);
			gc.system.sound.Play(ReloadStart, owner.pos);
			
			if(ReloadingLoop == null)
			{
				if ( data.reloadLoopSound != string.Empty )
				{
					SoundData ReloadLoop = EGame.i.getDatabase().getTangible<SoundData>(data.reloadLoopSound);
					ReloadingLoop = gc.system.sound.Play( ReloadLoop, owner.pos );
					ReloadingLoop.loop = true;
				}
			}
		}
	}
	
	private void doReloadEffect() 
	{		
		// Spreads reloadTime over the eight animation frames below. A reloadTime of 2 gives 0.25
		// per frame. With a local ReloadRateModifier of 0.5 it becomes 0.125, matching the scaled
		// reloadTime that OnReload sets.
		float denom = stats.reloadTime / 8;
		if(EGame.i.getLocalPlayer() == owner)
		{
			denom *= EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ReloadRateModifier];
		}
		
		reloadEffect = new AnimationEffect (0.1f, -1.5f, "ClipReload", 32, 32, denom, new int[]{0,1,2,3,4,5,6,7}, false);
		reloadEffect.transformFlip = false;
		owner.effects.addEffect(EffectDepth.NoLight, reloadEffect);
	}
	
	
	protected void doOutOfAmmoEffect()
	{			
		AnimationEffect outOfAmmo = new AnimationEffect (0.1f, -1.5f, "ClipOutOfAmmo", 32, 32, 0.2f, new int[]{0,1,2,3}, false);
		outOfAmmo.transformFlip = false;
		owner.effects.addEffect(EffectDepth.NoLight, outOfAmmo);
	}
	
	protected void setLoadedAmmo(int ammo)
	{
		item.customData.set("LoadedAmmo",ammo);
	}
	
	/// <summary>
	/// Called when a reload finishes. A player owner with a real ammo type pays one unit from the
	/// cache for a whole clip, and nothing is refilled if the cache is empty. Non-player owners,
	/// and the AmmoType.Count type, refill without paying. The local player's clip display is then
	/// refreshed.
	/// </summary>
	private void reloadAmmo()
	{		
		PlayerEntity player = owner as PlayerEntity;
		if (player != null)
		{
			if (data.ammoType != AmmoType.Count)
			{
				if (player.Container.ammoCache.GetAmmoCurrent(data.ammoType) == 0)
					return;
				player.Container.ammoCache.ConsumeAmmo (data.ammoType, 1);
			}
		}
		
		// clipSize is a float and is truncated here, so 30.9 refills to 30.
		this.setLoadedAmmo((int)stats.clipSize);
		
		if (EGame.i.getLocalPlayer() == owner)
		{
			if (data.hideAmmo)
				StatsUIAPI.SendClipChange(AmmoType.Count, 0,0);
			else
				StatsUIAPI.SendClipChange(data.ammoType, getLoadedAmmo(),(int)stats.clipSize);
		}
	}
	
	/// <summary>
	/// Returns early when the clip is already full or a reload is running. For the local player, a
	/// reload starts only if the reserve covers one shot. Other owners always start, and the reload
	/// time is scaled by the local ReloadRateModifier only for the local player. OnUpdate completes
	/// the reload later.
	/// </summary>
	public override void OnReload()
	{	
		if(getLoadedAmmo () == (int)stats.clipSize)
			return;
		
		if (reloading)
			return;
		
		if (manuallyReloaded)
			owner.ApplyEffect("ReloadPenalty", owner);
		else
			manuallyReloaded = true;
		
		if (getOwnerAmmoCount() >= ammoPerShot || EGame.i.getLocalPlayer() != owner)
		{
			ReloadSound();
			reloading = true;
			if (EGame.i.getLocalPlayer() == owner)
			{
				reloadTime.set( stats.reloadTime * EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ReloadRateModifier]);
			}
			else 
			{
				reloadTime.set( stats.reloadTime );
			}
			doReloadEffect();
		}
	}
	
	/// <summary>
	/// A non-player owner reports clipSize, so it always counts as having enough reserve to reload.
	/// </summary>
	protected int getOwnerAmmoCount()
	{
		PlayerEntity player = owner as PlayerEntity;
		if (player == null)
		{
			return (int)stats.clipSize;
		}
		else 
		{
			return player.Container.ammoCache.GetAmmoCurrent(data.ammoType);
		}
	}
	
	//consume ammo
	protected bool consumeAmmo()
	{
		// Loaded 1 with ammoPerShot 1 leaves 0 and returns true. Loaded 0 returns false and leaves
		// the count unchanged.
		int ammo = getLoadedAmmo();
		if ((ammo - ammoPerShot) < 0)
			return false;
		
		setLoadedAmmo(ammo - ammoPerShot);
		return true;
	}
	
	/// <summary>
	/// Requires at least one loaded round, then pays energyCostPerShot if it is non-zero.
	/// CheckAmmoEnergy calls this before consumeAmmo, so energy is drained first.
	/// </summary>
	private bool consumeEnergy()
	{
		if (getLoadedAmmo() <= 0)
			return false;
		
		if (data.energyCostPerShot == 0)
			return true;
				
		if (owner.energy < data.energyCostPerShot)
			return false;
		
		owner.drainEnergy(data.energyCostPerShot, owner);
		
		return true;
	}
	
	/// <summary>
	/// Applies the same test as consumeAmmo without changing the loaded count.
	/// </summary>
	public bool consumeAmmoCheck()
	{
		int ammo = getLoadedAmmo();
		if ((ammo - ammoPerShot) < 0)
			return false;
		else
			return true;
	}
	
	/// <summary>
	/// CreateProjectile subscribes this to every projectile. It dispatches update, deallocate and
	/// terrain-collision events to the virtual hooks, ignores other events, and always returns
	/// true.
	/// </summary>
	public bool OnProjectileEvent(nProjectile projectile, ProjectileEvent evt)
	{
		switch (evt)
		{
		case ProjectileEvent.update:
			OnProjectileUpdate(projectile);
			break;
			
		case ProjectileEvent.deallocate:
			OnProjectileKilled(projectile);
			break;
			
		case ProjectileEvent.collideTerrain:
			OnProjectileCollideTerrain(projectile);
			break;
		}
		return true;
	}
	
	/// <summary>
	/// Passes each in-flight projectile to every equipped component, together with that component's
	/// data.
	/// </summary>
	protected virtual void OnProjectileUpdate(nProjectile projectile)
	{
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] == null)
				continue;
			
			if (!toolRank.ContainsKey(components[i]))
				continue;
			
			components[i].OnUpdateProjectile(toolRank[components[i]],projectile);
		}
	}
	
	protected virtual void OnProjectileKilled(nProjectile projectile)
	{
	}
	
	protected virtual void OnProjectileCollideTerrain(nProjectile projectile)
	{
	}
	
	

	/// <summary>
	/// A RandomSeed of 0, or no seed, gives an unseeded generator. This must run before
	/// SetRenderer, and before any damage roll or muzzle flash, all of which use seededRandom.
	/// </summary>
	private void SetRandomizer()
	{
		int seed = 0;
		item.customData.get<int>("RandomSeed",out seed);
		
		if ( seed != 0 )
			seededRandom = new System.Random(seed);
		else
			seededRandom = new System.Random();
	}
	
	/// <summary>
	/// Copies the attachment points to the renderer. A named sprite gives a single frame part.
	/// Otherwise every part is picked at random from the part group, so the same seed picks the
	/// same parts on every equip.
	/// </summary>
	private void SetRenderer()
	{
		toolRenderer.offset = data.toolOffset;
		toolRenderer.muzzle = data.toolMuzzle;
		toolRenderer.pivot = data.toolPivot;
		toolRenderer.ejector = data.toolEjector;
		
		if (data.sprite != string.Empty)
		{
			//if not null we are loading the generic pistol, and we dont want any parts :P
			toolRenderer.clear();
			toolRenderer.setToolPart(ToolPart.Frame, "Gun_"+data.sprite);
		}
		else
		{
			ToolGroupData groupData = EGame.i.getDatabase().getTangible<ToolGroupData>(data.partGroup);
			
			// Random.Next excludes its upper bound, so frames equal to 4 yields a suffix of 1, 2
			// or 3.
			toolRenderer.setToolPart(ToolPart.Frame,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.frames));
			toolRenderer.setToolPart(ToolPart.Barrel,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.sets)+"_barrel");
			toolRenderer.setToolPart(ToolPart.Butt,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.sets)+"_butt");
			toolRenderer.setToolPart(ToolPart.Clip,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.sets)+"_clip");
			toolRenderer.setToolPart(ToolPart.Handle,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.sets)+"_handle");
			toolRenderer.setToolPart(ToolPart.Scope,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.sets)+"_scope");
			toolRenderer.setToolPart(ToolPart.Undergrip,"tools_empty_"+groupData.tag+"_"+ seededRandom.Next(1,groupData.sets)+"_undergrip");
			
			// The item colour is applied only to the randomly assembled parts.
			toolRenderer.color = item.color;
		}
		
		toolRenderer.setMuzzleFlare(new AnimationSheet("effects/" + data.muzzlePath ,(int)data.muzzleFrameSize.x, (int)data.muzzleFrameSize.y, "16"),0.06f,data.muzzleFrames);
		
	}
	
	/// <summary>
	/// Fills stats from customData. fireRate defaults to 0.03 and is raised to at least 0.03, so a
	/// stored 0.01 becomes 0.03. It then sets the reload timer, logs an error when ProjectileGUID
	/// is absent, and stores the base damage in the default damage type's slot.
	/// </summary>
	private void CollectStats()
	{
		if (!item.customData.get<float>("FireRate",out stats.fireRate))
			stats.fireRate = 0.03f;
		
		if (stats.fireRate < 0.03f)
			stats.fireRate = 0.03f;
		
		item.customData.get<float>("ReloadTime",out stats.reloadTime);
	
		item.customData.get<float>("Accuracy",out stats.critRate);
		item.customData.get<float>("Recoil",out stats.accuracy);
		
		item.customData.get<float>("DamageBase",out stats.damage);
		item.customData.get<float>("ClipSize",out stats.clipSize);
		
		item.customData.get<float>("SpecialValue",out stats.special);
		
		item.customData.get<float>("DamageRange",out stats.damageRange);

		if (EGame.i.getLocalPlayer() == owner)
			reloadTime.set(	this.stats.reloadTime * EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ReloadRateModifier]);
		else
			reloadTime.set(	this.stats.reloadTime );

		if (!item.customData.get<string>("ProjectileGUID",out projectileGUID))
			Debug.LogError("Tool does not have a projectile!");
		
		// defaultDamageType must already be set, which OnEquip does before calling this. The
		// damage is truncated, so 12.7 stores 12.
		DamageByType[(int)defaultDamageType] = (int)stats.damage;
	}
	
	protected virtual Vector2 GetMuzzlePosition()
	{
		return owner.GetMuzzlePosition();
	}
	
	protected virtual Vector2 GetMuzzleForward()
	{
		return owner.GetMuzzleForward();
	}
	
	/// <summary>
	/// Returns null when the projectile GUID does not resolve. For a player riding as a passenger,
	/// the vehicle becomes the projectile's owner. The method optionally jitters the spawn point,
	/// loads the shared config from ProjectileData, spawns the projectile, subscribes
	/// OnProjectileEvent, and hides it for visTime when visTime is positive.
	/// </summary>
	public nProjectile CreateProjectile(Vector2 muzzlePosition, Vector2 muzzleForward, float visTime)
	{
		ProjectileData projData = (ProjectileData)EGame.i.getDatabase().getTangible<ProjectileData>(projectileGUID);
		
		if (projData == null)
			return null;
		
		EoSEntity owningEntity = owner;
		
		if(owner.entityTypeID == (byte)EntityType.Player)//2
		{
			PlayerEntity player = (owner as PlayerEntity);
			if(player.passengerIn != null)
			{
				owningEntity = player.passengerIn;
			}
		}
		
		// Jitter depends on the aim. Forward (1,0) gives offset (0,1). With machinGunEffect 0.2
		// this clamps to (0,0.2), so only y varies, by plus or minus 0.2. Forward (0,-1) gives
		// (1,2), which wraps to (1,0) and clamps to (0.2,0).
		if (data.machinGunEffect > 0.0f)
		{
			Vector2 offset = new Vector2(1f-muzzleForward.x,1f-muzzleForward.y);
			if (offset.x > 1)
				offset.x-=2;
			if (offset.y > 1)
				offset.y-=2;
			
			offset.x = Mathf.Clamp(offset.x,-data.machinGunEffect,data.machinGunEffect);
			offset.y = Mathf.Clamp(offset.y,-data.machinGunEffect,data.machinGunEffect);
					
			muzzlePosition.x = muzzleRandom.Range(muzzlePosition.x - offset.x,muzzlePosition.x + offset.x);
			muzzlePosition.y = muzzleRandom.Range(muzzlePosition.y - offset.y,muzzlePosition.y + offset.y);
			
		}
		
		projectileConfig.spriteSheet = projData.sprite;
		projectileConfig.animFrames = projData.animFrames;
		projectileConfig.damageType = defaultDamageType;
		projectileConfig.size = projData.colliderSize;
		projectileConfig.knockBackStrength = this.data.hitKnockback;
		projectileConfig.impactSprite = projData.impactFX;
		projectileConfig.impactFrameCount = projData.impactFrames;
		projectileConfig.impactFps = 0.05f;
		projectileConfig.impactSound = projData.impactSound;
		projectileConfig.impactSpritePixelSize = projData.baseImpactSize;
		projectileConfig.inhertOwnerVelocity = projData.inheritOwnerVelocity;

		nProjectile projectile = nProjectile.CreateProjectile(
			muzzlePosition,muzzleForward*projectileVelocity,
			projectileLifeTime,
			owningEntity,
			projectileConfig,
			owner.EOSWorld);
		
		projectile.factionID = owner.factionID;
		
		projectile.onProjectileEvent+=new OnProjectileEvent(OnProjectileEvent);
		projectile.placeableCollides = CollisionType.B;
		projectile.gravityFactor = this.gravityFactor;
		// The projectile is created hidden and its visTimer is started with visTime.
		if (visTime > 0)
		{
			projectile.visTimer.set(visTime);
			projectile.visible = false;
		}
		return projectile;
	}
	
	/// <summary>
	/// Rolls damage around the default type's base, using the stored damage range.
	/// </summary>
	public int GetDefaultDamage()
	{
		return GetDamageRange(DamageByType[(int)defaultDamageType],(int)stats.damageRange);
	}
	
	protected virtual void Fire(Vector2 muzzlePosition,Vector2 muzzleForward)
	{
	}
	
	/// <summary>
	/// On a successful shot, energy and one shot's rounds are spent, and the owner is pushed by
	/// KnockBack. A shell particle is emitted if configured, and on non-server builds a muzzle
	/// flash is queued. Otherwise, when the clip is short and no reload runs, a reload is started
	/// if reserve allows, or the out-of-ammo effect plays. The local clip display is refreshed in
	/// every case.
	/// </summary>
	protected virtual void CheckAmmoEnergy(Vector2 muzzlePosition)
	{
		isFiring = false;
		if (consumeEnergy() && consumeAmmo())
		{
			Vector2 dir = (owner.pos - muzzlePosition).normalized;

			owner.vel += dir * KnockBack;

			string particleName = (( ComponentBasedToolData )data).shellEjection;
			if(particleName != string.Empty)
			{
				// Angle of the muzzle-to-ejector vector, as Atan2 of (-x, y) in degrees. Both
				// components are negated when the owner is flipped, which mirrors the ejection.
				Vector2 hex		= owner.GetMuzzlePosition()-owner.GetEjectorPosition();
				if(!owner.Flipped)
					shellParticleData.spawnDirection = Mathf.Rad2Deg * Mathf.Atan2(-hex.x,  hex.y);
				else
					shellParticleData.spawnDirection = Mathf.Rad2Deg * Mathf.Atan2(hex.x,  -hex.y);
				owner.EOSWorld.overParticleManager.SpawnParticals(1, 0f, particleName, owner.GetEjectorPosition(), shellParticleData.animationFrames,shellParticleData);
			}
		
			// The coroutine is posted to the Main thread queue and started there.
			if(!gc.net.IsServer)
			{
				ThreadEvents.AddThreadMessage(Threads.Main, (ThreadMessage msg)=>{
					gc.system.StartCoroutine(DoMuzzleFlash()); }
				);
			}
			

			isFiring = true;
			endShotLock = false;
		}
		else
		{
			
			if ( !reloading &&  getLoadedAmmo() - ammoPerShot < 0 )
			{
				if (getOwnerAmmoCount() >= ammoPerShot)
				{
					isFiring = false;
					this.manuallyReloaded = false;
					((PlayerEntity)owner).Reload();
				}
				else
				{
					doOutOfAmmoEffect();
				}
			}
		}
		
		if (EGame.i.getLocalPlayer() == owner)
		{
			if (data.hideAmmo)
				StatsUIAPI.SendClipChange(AmmoType.Count, 0,0);
			else
				StatsUIAPI.SendClipChange(data.ammoType, getLoadedAmmo(),(int)stats.clipSize);
		}
	}
	
	/// <summary>
	/// Creates a point light at the muzzle with intensity from Next(50,100)/100, which is 0.50 to
	/// 0.99. It removes the light after 0.1 seconds. Nothing happens when the owner has no world.
	/// </summary>
	private IEnumerator DoMuzzleFlash()
	{
		if(owner.EOSWorld != null)
		{
			Vector2 muzzle = owner.GetMuzzlePosition();
			DynamicPointLight lightSource = owner.EOSWorld.nLighting.CreatePointLight(muzzle, 5.0f,  seededRandom.Next (50,100)/100f);
			yield return new WaitForSeconds(0.1f);
			owner.EOSWorld.nLighting.RemoveLightSource(lightSource);
		}
		
	}
	
	public void ClipLowPitchModulator ( SoundInstance _shotFired )
	{
		// The division is floating point because clipSize is a float. A full clip gives pitch 1.0,
		// 15 of 30 gives 0.85, and empty gives 0.7.
		_shotFired.Pitch = 0.7f + 0.3f* ( getLoadedAmmo() / stats.clipSize ) ;
	}

	/// <summary>
	/// Plays nothing for other worlds. Only start-shot lists of length 1, 2 or 3 play; each sound
	/// is played at the muzzle and pitched by the clip level.
	/// </summary>
	protected virtual void PlayStartSound()
	{
		if (EGame.i.currentWorld != owner.currentWorld)
			return;
		
		if (data.theStartShots != null)
		{
			if ( data.theStartShots.Length == 1 )
			{
				ShotFire = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.theStartShots[0] ) , GetMuzzlePosition());
				ClipLowPitchModulator( ShotFire );
			}
			if ( data.theStartShots.Length == 2 )
			{
				ShotFire = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.theStartShots[0] ) , GetMuzzlePosition());
				ClipLowPitchModulator( ShotFire );
				ShotFire = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.theStartShots[1] ) , GetMuzzlePosition());
				ClipLowPitchModulator( ShotFire );
			}
			if (data.theStartShots.Length == 3 )
			{
				ShotFire = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.theStartShots[0] ) , GetMuzzlePosition());
				ClipLowPitchModulator( ShotFire );
				ShotFire = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.theStartShots[1] ) , GetMuzzlePosition());
				ClipLowPitchModulator( ShotFire );
				ShotFire = gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.theStartShots[2] ) , GetMuzzlePosition());
				ClipLowPitchModulator( ShotFire );
			}
		}
		// Drops the reference only once the last sound has already finished.
		if(ShotFire != null)
		{
			if(ShotFire.done)
			{
				ShotFire = null;
			}
		}
	}
	
	protected virtual void PlayEndSound()
	{
		if (EGame.i.currentWorld != owner.currentWorld)
			return;
		
		if(data.ShotEnd != string.Empty)
			gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>(data.ShotEnd), GetMuzzlePosition());
	}
	
	
	
	/// <summary>
	/// defaultDamageType is set before CollectStats because CollectStats writes that type's damage
	/// slot. SetRandomizer must precede SetRenderer, which draws from seededRandom.
	/// </summary>
	public override void OnEquip()
	{
		defaultDamageType = data.damageType;
		
		CollectStats();
		CreateComponents();
		SetRandomizer();
		SetRenderer();

		particleQueue.Clear();
		queEmitter = true;
		shellParticleData = EGame.i.getDatabase().getTangible<ParticleEmitterData>(((ComponentBasedToolData)data).shellEmitter);
		shellParticleData.spawnRate = 6.5f;
		shellParticleData.spawnRateVar = 0.0f;
		shellParticleData.spawnRotation = owner.aimAngle;
		if(!data.hideCrosshairs)
		{
			crosshair = new AnimationEffect(0, 0, "Crosshair_01", 16, 16, 0.066f, new int[]{0,1,2,3}, true);
			owner.effects.addEffect(EffectDepth.Last, crosshair);
		}
		
		if (EGame.i.getLocalPlayer() == owner)
		{
			if (data.hideAmmo)
				StatsUIAPI.SendClipChange(AmmoType.Count, 0,0);
			else
				StatsUIAPI.SendClipChange(data.ammoType, getLoadedAmmo(),(int)stats.clipSize);
			
			// Setting the timer at equip makes the first shot wait one full interval.
			fireTime.set(stats.fireRate * EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.FireRateModifier]);
			
			// Subscribed only for the local player. OnUnequip unsubscribes under the same
			// condition, so the handler is not left attached to the cache.
			EGame.i.getLocalPlayer().Container.ammoCache.onAmmoChange += OnAmmoCacheChange;
			// Recoil time is fireRate minus 0.05, clamped to the range 0 to 0.5. A fireRate of 0.2
			// gives 0.15, and 0.03 gives 0.
			toolRenderer.SetRecoil(data.recoilDistance,Mathf.Clamp(stats.fireRate-0.05f,0,0.5f));
		}
		else
		{
			fireTime.set(stats.fireRate);
		}
		
		gravityFactor = data.GetCustomFloat("gravity");

		// The static table is rebuilt on each equip and indexed by each tile's tileType byte, so
		// HitTile can find TileData by terrain type.
		terrainHash = new TileData[76];
		List<TileData> tiles = EGame.i.getDatabase().getTangibles<TileData>();
		foreach (TileData tile in tiles)
		{
			terrainHash[(byte)tile.tileType] = tile;
		}
		
		hitTileEmitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("HitTile");
		hitEmitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("HitEntity");
	}
	
	/// <summary>
	/// Ignores its arguments and resends this tool's own clip state.
	/// </summary>
	private void OnAmmoCacheChange (AmmoType ammoType, int current, int max)
	{
		if (data.hideAmmo)
			StatsUIAPI.SendClipChange(AmmoType.Count, 0,0);
		else
			StatsUIAPI.SendClipChange(data.ammoType, getLoadedAmmo(),(int)stats.clipSize);
	}
	
	/// <summary>
	/// Tells each equipped component it is unequipped before toolRank is cleared, because the loop
	/// needs the entries. It then cancels any running reload without refilling, stops the loop
	/// sound, ends the crosshair, clears the renderer and, for the local player, blanks the clip
	/// display and unsubscribes.
	/// </summary>
	public override void OnUnequip()
	{
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] == null)
				continue;
			
			if (!toolRank.ContainsKey(components[i]))
				continue;
			
			components[i].OnUnequipped(toolRank[components[i]]);
		}
		
		toolRank.Clear();
		reloading = false;
		if (reloadEffect != null)
		{
			owner.RemoveEffect("ReloadPenalty");
			reloadEffect.visible = false;
			reloadEffect = null;
		}
		if(ReloadingLoop != null)
		{
			ReloadingLoop.Stop();
			ReloadingLoop = null;
		}
		
		if (crosshair != null)
			crosshair.done = true;
		
		toolRenderer.clear();
		
		particleQueue.Clear();
		queEmitter = false;
		
		if (EGame.i.getLocalPlayer() == owner)
		{
			StatsUIAPI.SendClipChange(AmmoType.Count, 0,0);
			EGame.i.getLocalPlayer().Container.ammoCache.onAmmoChange -= OnAmmoCacheChange;
		}
	}
	
	public override void OnDraw()
	{
		if (components == null)
			return;
		
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] == null)
				continue;
			
			if (!toolRank.ContainsKey(components[i]))
				continue;
			
			components[i].Draw(toolRank[components[i]]);
		}
	}
	
	/// <summary>
	/// Order within a frame: crosshair, reload sound position, component updates, then held-trigger
	/// handling and firing, then the end-of-burst sound, and last the completion of a reload.
	/// </summary>
	public override void OnUpdate()
	{
		if (owner == null )
			return;

		if (crosshair != null)
		{
			if (!owner.Flipped)
			{
				// Places the crosshair 2.5 times the forward vector past the muzzle, relative to
				// the owner. The flipped branch mirrors this vector.
				crosshair.pos = owner.GetMuzzlePosition() + owner.GetMuzzleForward()*2.5f - owner.pos;
				crosshair.pos.x -= 0.46f;
			}
			else
			{
				crosshair.pos = owner.pos - (owner.GetMuzzlePosition() + owner.GetMuzzleForward()*2.5f);
				crosshair.pos.y = -crosshair.pos.y;
				crosshair.pos.x += 0.46f;
			}
		}
		if(reloading)
		{
			if( ReloadingLoop != null )
				ReloadingLoop.Position = owner.pos;
		}
		
		if(components != null)
			for (int i = 0; i < components.Length; i++)
			{
				if (components[i] == null)
					continue;
				
				if (!toolRank.ContainsKey(components[i]))
					continue;
				
				components[i].OnUpdate(toolRank[components[i]],owner.GetTargetPosition());
			}
		
		// Either trigger notifies components that the mouse is held, but only the left trigger
		// fires.
		if(owner.LeftTriggerDown || owner.RightTriggerDown)
		{
			for (int i = 0; i < components.Length; i++)
			{
				if (components[i] == null)
					continue;
				
				if (!toolRank.ContainsKey(components[i]))
					continue;
				
				components[i].OnMouseHeld(toolRank[components[i]],owner.GetTargetPosition());
			}
		
			if(owner.LeftTriggerDown)
			{
				// Holding fire during a reload keeps calling reset on the shot timer instead of
				// firing.
				if (reloading)
				{
					fireTime.reset();
				}
				else
				{
					if (fireTime.expired())
					{
						// The timer restarts only after a shot attempt. Attempts are paced by
						// fireRate whether or not ammo allowed the shot.
						Fire(GetMuzzlePosition(),GetMuzzleForward());
						if (EGame.i.getLocalPlayer() == owner)
						{
							fireTime.set(stats.fireRate * EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.FireRateModifier]);
						}
						else
						{
							fireTime.set(stats.fireRate);
						}
					}
				}
			}
		}
		if (!owner.LeftTriggerDown)
			isFiring = false;
		if (!isFiring && !endShotLock)
		{
			PlayEndSound();
			endShotLock = true;
		}
		
		// On expiry: play the end sound, stop the loop, remove ReloadPenalty, clear reloading, and
		// only then refill the clip with reloadAmmo.
		if (reloading)
		{
			if (reloadTime.expired())
			{			
				SoundData ReloadEnd = EGame.i.getDatabase().getTangible<SoundData>(data.reloadEndSound);
				gc.system.sound.Play(ReloadEnd, owner.pos);

				if(ReloadingLoop != null)
				{
					ReloadingLoop.Stop();
					ReloadingLoop = null;
				}
				
				owner.RemoveEffect("ReloadPenalty");
				reloading = false;
				reloadAmmo();
			}
		}
	}
	
	/// <summary>
	/// Forwards the press, with the owner's target position, to each equipped component.
	/// </summary>
	public override void OnMouseDown()
	{
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] == null)
				continue;
			
			if (!toolRank.ContainsKey(components[i]))
				continue;
			
			components[i].OnMouseDown(toolRank[components[i]],owner.GetTargetPosition());
		}
	}
	
	public override void OnMouseUp()
	{
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] == null)
				continue;
			
			if (!toolRank.ContainsKey(components[i]))
				continue;
			
			components[i].OnMouseUp(toolRank[components[i]],owner.GetTargetPosition());
		}
	}
	
	/// <summary>
	/// With damageRange 0 the base is returned without drawing a random number. A range at or above
	/// the base is cut to base minus 1, so base 5 with range 8 starts from 1. For base 10 and range
	/// 3 the start is 7, and the method adds half the sum of two draws from Range(0, 7); draws of 2
	/// and 5 give 7 + 3 = 10.
	/// </summary>
	protected int GetDamageRange(int damageBase, int damageRange, bool normal=true)
	{		
		if (damageRange == 0)
			return damageBase;
		if (damageRange >= damageBase)
			damageRange = damageBase-1;
		
		int returnBase = damageBase - damageRange;
		
		if (normal){
			returnBase += (seededRandom.Range( 0, (damageRange*2)+1 ) + seededRandom.Range( 0, (damageRange*2)+1 ))/2;
		}
		else {
			returnBase +=seededRandom.Range(0, (damageRange*2)+1 );
		}
		
		return returnBase;
	}
	
	/// <summary>
	/// Convenience overload that supplies a five-slot hit buffer.
	/// </summary>
	public bool IsWeaponAreaClear(Vector2 pivotPlus, Vector2 muzzlePlus) 
    {   
		Entity[] rayEntities = new Entity[5];
		return IsWeaponAreaClear(pivotPlus,muzzlePlus,ref rayEntities);
    }
	/// <summary>
	/// A null owner counts as clear. The check casts from pivot to muzzle, and a placeable-solid
	/// tile, or any visible tile that is neither a system tile nor a platform, blocks it. Entities
	/// are then cast only up to the terrain hit distance. The first Creature or Pawn whose
	/// factionID is not 1 blocks.
	/// </summary>
	public bool IsWeaponAreaClear(Vector2 pivotPlus, Vector2 muzzlePlus, ref Entity[] rayEntities) 
    {   
		if (owner == null)
		{
			return true;
		}
		
		bool ret = true;
		
        float rayDistance = 0;
        Point rayTile;
		Vector2 ray = muzzlePlus - pivotPlus;
		if (owner.currentWorld.collisionMap.raycastCollision(pivotPlus.x,pivotPlus.y,ray.x,ray.y,out rayDistance,out rayTile))
        {
			TerrainType tile = owner.EOSWorld.GetForeground(rayTile.x,rayTile.y);
			if (tile == TerrainType.PlaceableSolid)
				ret = false;
			else if ( TileRules.IsVisible(tile) && !TileRules.IsSystem(tile) && !TileRules.IsPlatform(tile) )
				ret = false;
		}

		//narrow rayentities to rayDistance
		ray = (muzzlePlus - pivotPlus).normalized*rayDistance;

		if (owner.currentWorld.raycastEntities(pivotPlus.x, pivotPlus.y, ray.x,ray.y,null,ref rayEntities) > 0)
        {
			foreach (Entity entity in rayEntities)
			{
				if (entity == null)
					break;//assume all subsequed entities are null
				
				if (entity.entityTypeID != (byte)EntityType.Creature && entity.entityTypeID != (byte)EntityType.Pawn)
					continue;

				if (entity.factionID == 1)
					continue;
				
				ret = false;
				break;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Stops the reload loop before the base exit runs.
	/// </summary>
	public override void OnExit()
	{
		if (ReloadingLoop != null)
		{
			ReloadingLoop.Stop();
			ReloadingLoop = null;
		}
		
		base.OnExit ();
	}
	
	/// <summary>
	/// Always returns true. It skips targets that are killed, at zero health, or of faction 1,
	/// along with players, projectiles, tiles, placeables and world items. Pawns take
	/// _receiveDamage without damageInfo. Other entities of type EoSEntity get receiveDamage, and
	/// creatures also spawn gib particles.
	/// </summary>
	public bool DamageEntity(Vector2 muzzlePos,Entity entity,DamageType damageType,int amount, DamageInfo damageInfo = default(DamageInfo),bool send = false)
	{
		if (entity._killed || entity.health == 0 || entity.factionID == 1 )
			return true;
		
		if (entity.entityTypeID == (byte)EntityType.Player || entity.entityTypeID == (byte)EntityType.Projectile || entity.entityTypeID == (byte)EntityType.Tile || entity.entityTypeID == (byte)EntityType.Placeable || entity.entityTypeID == (byte)EntityType.WorldItem)
			return true;
		
		if (entity.entityTypeID == (byte)EntityType.Pawn)//12
		{
			entity._receiveDamage(damageType,amount,owner);
			return true;
		}
		
		EoSEntity  eoSEntity = entity as EoSEntity;
		if (eoSEntity == null)
			return true;
		
		eoSEntity.receiveDamage(damageType,amount,owner, damageInfo, send);
		
		if (entity.entityTypeID == (byte)EntityType.Creature && hitEmitterData != null)
		{
			// Starts at pos plus half the size, then moves away from the muzzle by a quarter of
			// width plus height. A size of (2,2) moves it 1 unit.
			Vector2 hitParticlePositionOffset = entity.pos + (entity.size/2);
			hitParticlePositionOffset += (hitParticlePositionOffset-muzzlePos).normalized*((entity.size.x+entity.size.y)/4);
			
			Creature creature = (entity as Creature);
			if (creature != null)
			{
				entity.currentWorld.overParticleManager.SpawnParticals( 
					3,1f, ((CreatureData)creature.data).gibSheet,
					hitParticlePositionOffset,
					new Vector2(3,2), hitEmitterData);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Stays null until the first OnEquip fills it. HitTile indexes it by terrain type.
	/// </summary>
	private static TileData[] terrainHash = null;
	
	/// <summary>
	/// Acts only when hitEmitterData is loaded and the foreground tile is visible with known
	/// TileData. Particles spawn one unit from the tile position toward the muzzle.
	/// </summary>
	public void HitTile(Vector2 muzzlePos, Point tile)
	{
		if (hitEmitterData == null)
			return;
		
		TerrainType tileType = owner.EOSWorld.GetForeground(tile.x,tile.y);

		if(TileRules.IsVisible(tileType))
		{
			if (terrainHash[(byte)tileType] == null)
				return;
		
			Vector2 spawnAt = new Vector2(tile.x,tile.y);
			
			spawnAt += (muzzlePos - spawnAt).normalized;
			
			// The local variable named data hides the tool's data field for the rest of this
			// block.
			TileData data = EGame.i.getDatabase().getTangible<TileData>(terrainHash[(byte)tileType].guid);
			
			owner.currentWorld.overParticleManager.SpawnParticals(
					2,//eParticle
					1.0f, data.tileParticle,
					spawnAt,
					new Vector2(2,2), hitTileEmitterData);
		}
	}
}
