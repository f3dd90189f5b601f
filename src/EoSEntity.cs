/*
 * Base game entity that adds network replication, shields, damage resolution with crits and
 * misses, a floating health bar with resistance icons, navigation steering and placeable triggers
 * on top of Entity. The constructor seeds a per-entity Random and builds the health bar and
 * resistance effects. setup then creates the Navigator, which fixedUpdate, update and ChangeWorld
 * all dereference, so setup must run first. Damage passes from the rolling receiveDamage overload
 * into the virtual one, which optionally broadcasts the hit, applies crit or miss multipliers,
 * resistance and shields, and shows burst text before it hands off to base._receiveDamage.
 * CreatePacket writes the Add and Update layouts that ReceivePacket reads back in the same order,
 * and Message events carry heal, damage, energy and subclass payloads to the matching local
 * handlers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;

public delegate void OnEntityActivate(PlayerEntity activator);

public class EoSEntity : Entity, IAggroTarget, IConverser, IEventMarker, INetworkSubject
{
	/// <summary>
	/// Shared by every instance; it is used only to draw each entity's seed in the constructor.
	/// </summary>
	private static System.Random randomSeed = new System.Random();

	/// <summary>
	/// Raised by Activate after the quest event.
	/// </summary>
	public event OnEntityActivate OnEntityActivate;

	private NetworkSubjectInfo _info = new NetworkSubjectInfo();
	public NetworkSubjectInfo info
	{
		get { return _info; }
	}
	
	public virtual byte SubjectTypeID
	{
		get { return EOSNetSubjectID.UNDEFINED_EOS_ENTITY; }
	}

	/// <summary>
	/// Every entity uses channel 1.
	/// </summary>
	public int SubjectChannelID
	{
		get { return 1; }
	}
	
	public virtual bool SaveToWorld
	{
		get { return false; }
	}
	
	/// <summary>
	/// The as-cast yields null when the current world is not an EdgeDynamicWorld; the setter
	/// assigns currentWorld directly.
	/// </summary>
	public EdgeDynamicWorld EOSWorld
	{
		get{ return this.currentWorld as EdgeDynamicWorld;}
		set{this.currentWorld = value;}
	}
	
	public SpriteEffectManager effects = new SpriteEffectManager();
	public StatusEffectManager statusEffects = new StatusEffectManager();
	
	AnimationEffect healthBar;
	/// <summary>
	/// One slot per DamageType index 0 to 4, read in parallel with resistances[i] in
	/// UpdateResistanceDisplay.
	/// </summary>
	AnimationEffect[] resistanceEffects = new AnimationEffect[5];

	// Stat changes
	public int dodge;
	/// <summary>
	/// Delay after damage before shield recovery starts; ShieldDamage restarts it on every hit.
	/// </summary>
	public Timer shieldRecoveryTimer = new Timer(30f);
	/// <summary>
	/// Whether healthBar has been added to the world's sprite effects; update re-adds it whenever
	/// this is false.
	/// </summary>
	private bool healthBarActive = false;

	/// <summary>
	/// ShieldDamage clears this so that the next recovery step plays the charge sound once for
	/// players.
	/// </summary>
	public bool didChargeFX = true;

	public int seed = 0;
	/// <summary>
	/// seed divided by int.MaxValue, so it lies in [0, 1).
	/// </summary>
	public float seedRatio = 0;
	public System.Random random = new System.Random();

	private double lastTimeUpdate = 0;
	
	private Vector2 newPosition;
	private Vector2 lastPosition;
	private Vector2 newVelocity;
	
	/// <summary>
	/// Spaces shield recovery steps one timer period apart.
	/// </summary>
	Timer recoveryTick = new Timer(1f);

	// Limited damage value
	public int shield = 0;
	public int maxShield = 0;

	/// <summary>
	/// receiveDamage sets the delay to 0.1 and the flash to 0.25, so IsDamageFlash is true only in
	/// the window between the two expiries.
	/// </summary>
	Timer hitFlash = new Timer(0f);
	Timer hitFlashDelay = new Timer(0f);
	
	// AI!
	public Navigator nav;
	/// <summary>
	/// When true, fixedUpdate replaces vel with the Navigator's output for non-players on
	/// non-clients.
	/// </summary>
	public bool useNaviator = false;

	/// <summary>
	/// Set by UpdateColor so that draw restores the material colour after base.draw.
	/// </summary>
	private bool didColorChange = false;
	
	public EoSEntity( World world, float x, float y, EntitySettings settings ) : base (world,x,y,settings)
	{
		seed = randomSeed.Next(0, int.MaxValue);
		// E.g. a seed of int.MaxValue/2 gives roughly 0.5.
		seedRatio = seed / (float)int.MaxValue;
		// Seeding with seed makes this entity's sequence reproducible from that one number.
		random = new System.Random(seed);

		statusEffects.SetReady(this);
		
		healthBar = new AnimationEffect(0, 0, "Entities/Common/healthbar_entity", 64, 12, 0.11f, Animation.ToFrom(0,13), true);
		healthBar.Pause = true;
		healthBar.visible = false;
		healthBar.transformFlip = false;
		
		Chat = new PlayerChat(this);
		
		// With no world the bar is not registered yet; healthBarActive stays false and update
		// registers it once EOSWorld is non-null.
		if (world != null)
		{
			world.spriteEffects.addEffect(EffectDepth.NoLight, healthBar);
			healthBarActive = true;
		}
		
		for (int i = 0; i < resistanceEffects.Length; i++)
		{
			// The sprite path is built from the DamageType name for index i; these icons go in at
			// Last depth so draw renders them after the sprite.
			AnimationEffect effect = new AnimationEffect(0, 0, "Entities/Common/resist_backdrop" + (DamageType)i, 16, 16, 0.11f, new int[] {0}, true);
			effect.Pause = true;
			effect.visible = false;
			effect.transformFlip = false;
			
			resistanceEffects[i] = effect;
			effects.addEffect(EffectDepth.Last, effect);
		}
	}
	
	/// <summary>
	/// Writes a ushort reference: 0 for null or for any entity that is not an EoSEntity, otherwise
	/// its uniqueID. Receive reads it back, so a real uniqueID of 0 would read as null.
	/// </summary>
	public static void Send(Entity entity, NetOutgoingMessage msg)
	{
		if (!(entity is EoSEntity))
		{
			msg.Write((ushort)0);
		}

		var eNetSubject = entity as EoSEntity;

		if (eNetSubject == null) return;
		msg.Write(eNetSubject.info.uniqueID);
	}
	
	/// <summary>
	/// Returns null for id 0, and also when the subject found is not of type T, because of the
	/// as-cast.
	/// </summary>
	public static T Receive<T>(NetIncomingMessage msg) where T : EoSEntity
	{
		var id = msg.ReadUInt16();
		if (id == 0) return null;

		return ENet.i.GetNetworkSubject(id) as T;
	}
	
	/// <summary>
	/// Empty save hooks for subclasses; Load and Flush do nothing here.
	/// </summary>
	public virtual void Load(int oldVersion, int currentVersion, BinaryReader reader)
	{
	}
		
	public virtual void Flush(BinaryWriter writer)
	{
	}

	public override void setup()
	{
		// The Navigator is created here rather than in the constructor, starting from the current
		// position and velocity.
		nav = new Navigator(EOSWorld, OnSteeringEvent);
		nav.position = pos;
		nav.velocity = vel;

		base.setup();
	}

	public virtual void OnSteeringEvent(SteeringEvent evt)
	{
	}
	
	public override void ChangeWorld(World newWorld)
	{
		// The old bar is marked done and healthBarActive is cleared, so update registers healthBar
		// with the new world.
		ResetHealthBar();

		base.ChangeWorld(newWorld);
		// Runs after base.ChangeWorld so that EOSWorld already refers to the new world.
		nav.world = EOSWorld;
	}
	
	public override void kill()
	{
		if (useBossHealthBar)
		{
			UIManager.ClearBossBar();
		}

		// Shields are zeroed and the local player's UI is told before the KilledEntity event and
		// base.kill run.
		shield = 0;
		
		if (this == EGame.i.getLocalPlayer())
		{
			StatsUIAPI.SendShieldChange(shield, maxShield);
		}

		if (EOSWorld != null)
		{
			// The event position is pos truncated to ints.
			EOSWorld.predefinedEventManager.SendGameEvent((int)pos.x, (int)pos.y, PredefinedEventGameEvents.KilledEntity, this);
		}
		
		ResetHealthBar();

		base.kill();
	}

	public void ResetHealthBar()
	{
		if (healthBar != null)
		{
			healthBar.done = true;
		}

		healthBarActive = false;
	}
	
	public override void fixedUpdate()
	{
		// Steering drives velocity only for non-player entities, and never on a client.
		if (useNaviator && entityTypeID != EOSEntityType.PLAYER && !gc.net.IsClient)
		{
			vel = nav.Update(Time.fixedDeltaTime);
		}
		
		base.fixedUpdate();
	}
	
	public override void update()
	{
		statusEffects.update();
		effects.update();

		// A boss entity in the world being viewed hides its own bar and feeds the shared boss bar
		// instead.
		if (useBossHealthBar && currentWorld == EGame.i.currentWorld)
		{
			if (healthBar != null)
			{
				healthBar.visible = false;
			}

			UIManager.UpdateBossBar(name, health, maxHealth);
		}
		
		//healthbar drawing
		if (entityTypeID != (int)EOSEntityType.PLAYER)
		{
			if (!healthBarActive && EOSWorld != null)
			{
				EOSWorld.spriteEffects.addEffect(EffectDepth.NoLight, healthBar);
				healthBarActive = true;
			}
			
			// The bar shows only while damaged, placed centred horizontally and 0.2 above the
			// entity's top.
			if (this.health != this.maxHealth)
			{
				healthBar.pos.x = pos.x + size.x/2.0f;
				healthBar.pos.y = pos.y + size.y + 0.2f;
				// Vehicles and boss entities still get the position and frame set, but are never
				// made visible here.
				if (entityTypeID != (int)EOSEntityType.VEHICLE && !useBossHealthBar)
				{
					healthBar.visible = true;
				}
				// Damage fraction picks one of frames 0 to 13; e.g. health 25 of 100 gives 0.75,
				// so frame floor(9.75) = 9.
				float num = 1.0f - ((float)health/(float)maxHealth);
				healthBar.setFrame(Mathf.FloorToInt(13f*num));
			}
			else
			{
				healthBar.visible = false;
			}
			UpdateResistanceDisplay();
		}
		else
		{
			healthBar.visible = false;
		}
		
		// recoveryTick is reset only after a recovery step, so while it stays expired this block,
		// and the local player's shield UI update, runs on every update.
		if (recoveryTick.expired())
		{
			if (shieldRecoveryTimer.expired())
			{
				// Other entities always pass; the local player recovers only while neither downed
				// nor incapped.
				if (EGame.i.getLocalPlayer() != this || (!EGame.i.getLocalPlayer().Death.Downed && !EGame.i.getLocalPlayer().Death.Incapped))
				{
					// Tenth of maxShield, at least 1; e.g. maxShield 45 gives 4 per step, clamped
					// to maxShield. With maxShield 0 the clamp keeps the shield at 0.
					int recoveryAmount = Mathf.Max(1, maxShield / 10);
					
					shield = Mathf.Clamp(shield + recoveryAmount, 0, maxShield);
					
					recoveryTick.reset();
					
					if (entityTypeID == EOSEntityType.PLAYER)
					{
						PlayerEntity player = (PlayerEntity)this;
						if (!didChargeFX)
						{
							player.SFX.DoShieldCharge();
							didChargeFX = true;
						}
					}

					// Once full, the recovery delay restarts: the local player's comes from
					// ShieldRecovery times ShieldRecoveryModifier, and every other entity's is 30.
					if (shield == maxShield)
					{
						if (EGame.i.getLocalPlayer() == this)
						{
							shieldRecoveryTimer.set(EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ShieldRecovery] * EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ShieldRecoveryModifier]);
						}
						else
						{
							shieldRecoveryTimer.set(30f);
						}
					}
				}
			}
			
			if (this == EGame.i.getLocalPlayer())
			{
				StatsUIAPI.SendShieldChange(shield, maxShield);
			}
			
		}
		
		base.update();
		
		// forward is updated only while moving, so a stopped entity keeps its last facing.
		if (vel != Vector2.zero)
		{
			nav.forward = vel;
		}
		
		nav.position = pos;
		nav.velocity = vel;
		
		//don't emit steering events with a speed of 0 while still moving, it confuses players
		if (entityTypeID == EOSEntityType.PLAYER)
		{
			nav.speed = vel.magnitude;
		}
	}
	
	/// <summary>
	/// Lays out an icon for each nonzero resistance, left to right in steps of 0.5 starting at
	/// size.x - 1, relative to pos through effects.objectSpaceOffset. E.g. resistances at indices 1
	/// and 3 sit at size.x - 1 and size.x - 0.5. Icons show only while damaged.
	/// </summary>
	public void UpdateResistanceDisplay()
	{
		if (entityTypeID == EOSEntityType.PLAYER)
		{
			return;
		}
		
		float currentX = 0f;
		
		for (int i = 0; i < 5; i++)
		{
			byte r = resistances[i];
			
			if (r != 0 && this.health != this.maxHealth)
			{
				resistanceEffects[i].visible = true;
				resistanceEffects[i].pos.x = size.x - 1.0f + currentX;
				resistanceEffects[i].pos.y = size.y + 0.3f;
				currentX += 0.5f;
			}
			else
			{
				resistanceEffects[i].visible = false;
			}
		}
	}

	public virtual void Activate(PlayerEntity activator)
	{
		// Quest progress is reported only off-client, while the OnEntityActivate event fires on
		// every side.
		if (!gc.net.IsClient)
		{
			activator.Stats.quests.SendGameEvent(QuestGameEvent.ActivatedEntity, this);
		}

		if (this.OnEntityActivate != null)
		{
			this.OnEntityActivate.Invoke(activator);
		}
	}
	
	public void UpdateColor()
	{
		// During the flash window the material is set to white with zero alpha for the base sprite
		// draw only; draw sets it to Color.clear afterwards.
		if (IsDamageFlash() && currentAnim != null && currentAnim.sheet.image.material != null)
		{
			currentAnim.sheet.image.material.color = new Color(1.0f, 1.0f, 1.0f, 0f);
			didColorChange = true;
		}		
	}
	
	public bool IsDamageFlash()
	{
		return !hitFlash.expired() && hitFlashDelay.expired();
	}
	
	public override void draw()
	{
		// Effects are drawn relative to the entity's position, First depth before the sprite and
		// Last depth after it.
		effects.objectSpaceOffset = pos;
		effects.draw(EffectDepth.First);
		
		if (entityTypeID != (int)EOSEntityType.PLAYER)
		{
			UpdateColor();
		}
		
		base.draw();

		if (didColorChange)
		{
			currentAnim.sheet.image.material.color = Color.clear;
			didColorChange = false;
		}
		
		effects.draw(EffectDepth.Last);
		
		EGame.i.eventMarkerRenderer.add(this);
	}
	
	public override void drawOverlay()
	{
		// Draws this entity's own NoLight effects; the health bar sits in the world's effect
		// manager, not here.
		effects.draw(EffectDepth.NoLight);
        Chat.Draw();
	}

	public override void murdered(Entity murderer)
	{
		// Quest kill credit goes only to a player murderer.
		if (murderer != null && murderer.entityTypeID == EOSEntityType.PLAYER)
		{
			((PlayerEntity)murderer).Stats.quests.SendGameEvent(QuestGameEvent.KilledEntity, this);
		}

		base.murdered(murderer);
	}

	public override void receiveHeal(int amount, Entity from)
	{
		base.receiveHeal(amount, from);
	}
	
	/// <summary>
	/// The server broadcasts [ReceiveHeal byte, source id or 0, amount int32], the order
	/// ReceivePacket reads. The heal is applied locally on any non-client. On a client neither
	/// branch runs, so the call has no effect there.
	/// </summary>
	public void sendReceiveHeal(int amount, Entity from)
	{
		if (gc.net.IsServer)
		{
			var msg = gc.net.CreateMessage();
			msg.Write((byte)EntityMessage.ReceiveHeal);
			if (from is EoSEntity)
			{
				msg.Write(((EoSEntity)from).info.uniqueID);
			}
			else
			{
				msg.Write((ushort)0);
			}
			msg.Write(amount);
			info.SendSubjectMessage(this, true, msg);
		}

		if (!gc.net.IsClient)
		{
			receiveHeal(amount, from);
		}
	}


	public void receiveDamage(DamageType damageType, int amount, Entity from, float attackerCritRate, int attackerAccuracy, bool send = false)
	{
		// Next(0,100) gives 0 to 99, so a crit rate of 25 crits on rolls 0 to 24, 25 in 100.
		int critRoll = random.Next(0,100);
		
		DamageInfo dmgInfo = critRoll < attackerCritRate ? DamageInfo.Crit : DamageInfo.None;
		
		// Next(0, dodge) gives 0 up to dodge - 1, and a negative dodge throws. With dodge 0 the
		// roll is 0, so a miss needs a negative accuracy.
		int miss = random.Next(0, dodge);
		
		if (dmgInfo == DamageInfo.None)
		{
			// Misses are tested only when the hit is not a crit; e.g. dodge 50 and accuracy 30
			// miss on rolls 31 to 49.
			dmgInfo = miss > attackerAccuracy ? DamageInfo.Miss : DamageInfo.None;
		}
		
		receiveDamage(damageType, amount, from, dmgInfo, send);
	}

	public virtual void receiveDamage(DamageType damageType, int amount, Entity from, DamageInfo info = DamageInfo.None, bool send = false)
	{	
		// A zero amount is dropped before any message or effect.
		if(amount == 0) return;
		
		// The message carries the amount before multipliers plus the DamageInfo, so the receiver
		// applies crit or miss itself with send false.
		if (send && gc.net.IsConnected)
		{
			var msg = gc.net.CreateMessage();
			msg.Write((byte)EntityMessage.ReceiveDamage);
			if (from is EoSEntity)
			{
				msg.Write(((EoSEntity)from).info.uniqueID);
			}
			else
			{
				msg.Write((ushort)0);
			}
			msg.Write((byte)damageType);
			msg.Write((byte)info);
			msg.Write(amount);
			this.info.SendSubjectMessage(this, true, msg);
		}
		
		bool critical = false;
		bool miss = false;
		
		switch (info)
		{
			case DamageInfo.Crit:
			{
				// Crit doubles; a miss halves with integer division, so 5 becomes 2.
				amount *= 2;
				critical = true;
			}
			break;
			
			case DamageInfo.Miss:
			{
				amount /= 2;
				miss = true;
			}
			break;
		}
		
		// dmg, the resisted value, decides whether shields are hit and which number is shown; the
		// health damage passed on is amount after shields. True damage skips shields.
		int dmg = ResistDamage(damageType, amount);
		
		if (dmg != 0)
		{
			if (damageType != DamageType.True)
			{
				amount = ShieldDamage(amount);
			}
		}
		
		hitFlashDelay.set(0.1f);
		hitFlash.set(0.25f);
		
		//only show how much damage was done if it was actually received
		if (!(this == from && ignoreDamage && EGame.i.currentWorld == currentWorld))
		{
			if (dmg != 0 && health != 0 && entityTypeID != EOSEntityType.PROJECTILE)
			{
				int burstAmount = dmg;
				
				// Damage to an entity with ignoreDamage still shows text, but reads 0.
				if (ignoreDamage)
				{
					burstAmount = 0;
				}
				
				Color color = DamageColor.color[(byte)damageType];
						
				if (EGame.i.getLocalPlayer() == this)
				{
					color = Color.red;
				}
				
				// Text appears at pos plus a random direction scaled by 1.5.
				BurstTextUIAPI.AddBurstText("" + burstAmount, critical, miss, color, (RandomExtensions.Direction(random) * 1.5f) + pos);
			}
		}
		
		// A client that sent the hit stops here; health changes only on the send=false path, as
		// used by ReceivePacket.
		if (send && gc.net.IsClient) return;
		
		//apply resulting damage to health
		base._receiveDamage(damageType, amount, from);
	}
	
	/// <summary>
	/// Shields absorb first and the remainder is returned; e.g. shield 30 and amount 50 return 20
	/// and shatter a player's shield, while shield 30 and amount 10 return 0 and leave 20. Every
	/// call, even with no shield, clears didChargeFX and restarts the recovery delay.
	/// </summary>
	public int ShieldDamage(int amount)
	{
		if (shield != 0 && amount != 0)
		{
			int raw = amount;
			int wasShielded = shield;
			
			amount -= shield;
			
			if (amount < 0) amount = 0;
			
			shield -= raw;
			
			if (shield <= 0)
			{
				shield = 0;
				
				if (wasShielded != 0 && entityTypeID == EOSEntityType.PLAYER)
				{
					((PlayerEntity)this).SFX.DoShieldShatter();
				}
			}
		}
		
		didChargeFX = false;
		
		if (EGame.i.getLocalPlayer() == this)
		{
			shieldRecoveryTimer.set(EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ShieldRecovery] * EGame.i.getLocalPlayer().Stats.attributes[PlayerAttribute.ShieldRecoveryModifier]);
		}
		else
		{
			shieldRecoveryTimer.set(30f);
		}
		
		return amount;
	}
	
	public void ShieldHeal(int amount)
	{
		// Clamped to 0..maxShield.
		shield = Mathf.Clamp(shield + amount, 0, maxShield);
	}

	/// <summary>
	/// Same server-broadcast and local-apply pattern as sendReceiveHeal, tagged DrainEnergy.
	/// </summary>
	public void sendDrainEnergy(int amount, Entity from)
	{
		if (gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage();
			msg.Write((byte)EntityMessage.DrainEnergy);
			if (from is EoSEntity)
			{
				msg.Write(((EoSEntity)from).info.uniqueID);
			}
			else
			{
				msg.Write((ushort)0);
			}
			msg.Write(amount);
			info.SendSubjectMessage(this, true, msg);
		}
		
		if (!gc.net.IsClient)
		{
			drainEnergy(amount, from);
		}
	}

	public override void drainEnergy(int amount, Entity from)
	{
		base.drainEnergy(amount, from);
	}

	/// <summary>
	/// Same pattern as sendDrainEnergy, tagged ChargeEnergy.
	/// </summary>
	public void sendChargeEnergy(int amount, Entity from)
	{
		if (gc.net.IsServer)
		{
			NetOutgoingMessage msg = gc.net.CreateMessage();
			msg.Write((byte)EntityMessage.ChargeEnergy);
			if (from is EoSEntity)
			{
				msg.Write(((EoSEntity)from).info.uniqueID);
			}
			else
			{
				msg.Write((ushort)0);
			}
			msg.Write(amount);
			info.SendSubjectMessage(this, true, msg);
		}
		
		if (!gc.net.IsClient)
		{
			chargeEnergy(amount, from);
		}
	}

	public override void chargeEnergy(int amount, Entity from)
	{
		base.chargeEnergy(amount, from);
	}

	public virtual bool ApplyEffect(string effectGUID, Entity from)
	{
		// Returns true only when the effect applied and the entity is in the world being viewed;
		// outside it the effect may still apply while false is returned.
		if (statusEffects.ApplyEffect(effectGUID, from) && EGame.i.currentWorld == currentWorld)
		{
			StatusEffect statusEffect = statusEffects.getEffect(effectGUID);
		
			return true;
		}
		
		return false;
	}

	public virtual void RemoveEffect(string effectGUID)
	{
		// Does nothing when the effect is not present.
		StatusEffect statusEffect = statusEffects.getEffect(effectGUID);
		if (statusEffect != null)
		{
			statusEffects.RemoveEffect(statusEffect);
		}		
	}

	/// <summary>
	/// Wraps a subclass payload behind the EntityMessage tag; ReceivePacket strips the tag and
	/// hands the rest to OnReceiveMessage.
	/// </summary>
	public virtual void SendMessage(NetOutgoingMessage msg, bool replicated)
	{
		var eMsg = gc.net.CreateMessage();
		eMsg.Write((byte)EntityMessage.EntityMessage);
		eMsg.Write(msg);
		info.SendSubjectMessage(this, replicated, eMsg);
	}

	public virtual void OnReceiveMessage( NetIncomingMessage msg )
	{
	}


	public virtual bool IsTargetable()
	{
		// Not targetable once killed.
		return !_killed;
	}

	public Vector2 GetPosition()
	{
		// Position without the sprite offset.
		return pos - offset;
	}

	public int GetFactionID()
	{
		return this.factionID;
	}

	public EoSEntity GetEoSEntity()
	{
		return this;
	}
	
	public int GetPlaceableUID()
	{
		// An entity reports -1 as its placeable UID.
		return -1; //it's an entity.
	}
	
	public float GetStealthModifier()
	{
		return 100f;
	}
	
	public virtual void OnReceiveUpdate( NetIncomingMessage msg )
	{
	}

	public virtual void OnCreateUpdate( NetOutgoingMessage msg )
	{
	}
	
	public virtual void OnReceiveAdd( NetIncomingMessage msg )
	{
	}
	
	public virtual void OnCreateAdd( NetOutgoingMessage msg )
	{
	}

	/// <summary>
	/// Add writes pos, vel, health int32 and seed, then subclass data. Update writes pos, vel, and
	/// health and maxHealth as variable-length ints, then subclass data. ReceivePacket must read
	/// the same order.
	/// </summary>
	public virtual void CreatePacket( SubjectEvent eventType, NetworkEvent evt )
	{
		switch (eventType)
		{
			case SubjectEvent.Add:
			{
				evt.message.Write(pos.x);
	            evt.message.Write(pos.y);
				evt.message.Write(vel.x);
				evt.message.Write(vel.y);
				evt.message.Write(health);
				evt.message.Write(seed);
				
				// Writing an Add packet restarts this side's Random from seed.
				random = new System.Random(seed);
	
				OnCreateAdd((NetOutgoingMessage)evt.message);
			}
			break;

			case SubjectEvent.Update:
			{
				evt.message.Write(pos.x);
	            evt.message.Write(pos.y);
				evt.message.Write(vel.x);
				evt.message.Write(vel.y);
				evt.message.WriteVariableInt32(health);
				evt.message.WriteVariableInt32(maxHealth);
			
				OnCreateUpdate((NetOutgoingMessage)evt.message);
			}
			break;
		}
	}

	public virtual void ReceivePacket( SubjectEvent eventType, NetworkEvent evt )
	{
		try
		{
			switch (eventType)
			{
    			case SubjectEvent.Add:
    				pos.x  = evt.message.ReadFloat();
    	            pos.y  = evt.message.ReadFloat();
    				vel.x = evt.message.ReadFloat();
    				vel.y = evt.message.ReadFloat();
    				// Last, new and current position start equal, so there is no gap between them.
    				lastPosition = pos;
    				newPosition = pos;
    	            newVelocity = vel;
 
    			    health = evt.message.ReadInt32();
    			    seed = evt.message.ReadInt32();
    			    // Only seed and seedRatio are taken from the packet.
    			    seedRatio = seed / (float)int.MaxValue;
    
    				OnReceiveAdd((NetIncomingMessage)evt.message);
    				break;
    			
    			case SubjectEvent.Update:
    				lastPosition = pos;
    				
    	            newPosition.x = evt.message.ReadFloat();
    	            newPosition.y = evt.message.ReadFloat();
    				newVelocity.x = evt.message.ReadFloat();
    				newVelocity.y = evt.message.ReadFloat();
    				
    				//don't update if it's a player who's mounting or dismounting something
    				if (entityTypeID != EOSEntityType.PLAYER)
    				{
    					pos = newPosition;
    					vel = newVelocity;
    				}
    				else if (((PlayerEntity)this).mounted == null && ((PlayerEntity)this).passengerIn == null)
    				{
    					pos = newPosition;
    					vel = newVelocity;
    				}
    
    			    health = evt.message.ReadVariableInt32();
    			    maxHealth = evt.message.ReadVariableInt32();
            
    				OnReceiveUpdate((NetIncomingMessage)evt.message);
    				break;
    			
    			case SubjectEvent.Message:
    					ushort id = 0;
    					int amount = 0;
    				
    				var type = (EntityMessage)evt.message.ReadByte();
    				EoSEntity entity = null;
    				
    				switch (type)
    				{
    					case EntityMessage.ReceiveDamage:
    						id = evt.message.ReadUInt16();
    						DamageType damageType = (DamageType)evt.message.ReadByte();
    						DamageInfo info = (DamageInfo)evt.message.ReadByte();
    						amount = evt.message.ReadInt32();
    						// An unknown source or id 0 falls back to this entity as the source.
    						entity = gc.net.GetNetworkSubject(id) as EoSEntity;
    						if (entity == null) entity = this;
    						// send defaults to false here, so the damage applies without being
    						// broadcast again.
    						receiveDamage(damageType, amount, entity, info);
    						break;
    						
    					case EntityMessage.ReceiveHeal:
    						id = evt.message.ReadUInt16();
    						amount = evt.message.ReadInt32();
    						entity = gc.net.GetNetworkSubject(id) as EoSEntity;
    						if (entity == null) entity = this;
    						receiveHeal(amount, entity);
    						break;
    					
    					case EntityMessage.DrainEnergy:
    						id = evt.message.ReadUInt16();
    						amount = evt.message.ReadInt32();
    						entity = gc.net.GetNetworkSubject(id) as EoSEntity;
    						if (entity == null) entity = this;
    						drainEnergy(amount, entity);
    						break;
    					
    					case EntityMessage.ChargeEnergy:
    						id = evt.message.ReadUInt16();
    						amount = evt.message.ReadInt32();
    						entity = gc.net.GetNetworkSubject(id) as EoSEntity;
    						if (entity == null) entity = this;
    						chargeEnergy(amount, entity);
    						break;
    
    					case EntityMessage.EntityMessage:
                            OnReceiveMessage((NetIncomingMessage)evt.message);
    						break;
    				}
    				break;
    			
    			case SubjectEvent.Remove:
    				// A Remove event clears the bar and kills the entity locally.
    				ResetHealthBar();
    				kill();
    				break;
			}
		}
		catch (Exception e)
		{
			// Any read failure is logged and the player is offered only an exit to the main menu.
			Debug.LogError("Exception in ReceivePacket for " + this + " name : " + name + " exception : " + e);

			PopupDialogUI.QuickConfirm("Network Error!", "There was a problem receiving packet data from the server.", "Exit to menu",
			(int button) =>
			{
				EGame.i.ExitToMainMenu(false);
			});
		}
	}
	
	public virtual void OnDisconnected()
	{
	}	
	
	public World GetWorld()
	{
		return currentWorld;
	}
	
	public float GetRenderSize()
	{
		// Larger of the two dimensions; e.g. a 2 by 3 size gives 3.
		float ghostSize;
		if (size.x > size.y)
		{
			ghostSize = size.x;
		}
		else
		{
			ghostSize = size.y;
		}
		
		return ghostSize;
	}
	
	public void SetHealthBarVisibility(bool vis)
	{
		// update reassigns visible on most paths, so this can be overwritten on the next update.
		healthBar.visible = vis;
	}
	
	public int getPlaceableUID()
	{
		return 0;
	}
	
	public ushort getEntityNetID()
	{
		return info.uniqueID;
	}
	
	public virtual string GetHoverText()
	{
		return null;
	}
    
	/// <summary>
	/// Placeable enter and exit callbacks are ignored unless this is set, and EOSWorld must then be
	/// non-null.
	/// </summary>
	public bool invokePlaceableTrigger;
	/// <summary>
	/// UniqueIDs of placeables the entity is currently inside, so OnEntityEnter fires once per
	/// placeable even if entry is reported again, and OnEntityExit fires only for ones entered.
	/// </summary>
	private HashSet<Int32> occupiedPlaceables = new HashSet<int>();
    
    public override void OnPlaceableTriggerEnter(Int32 x, Int32 y)
    {
        if (!invokePlaceableTrigger) return;

        var placeable = EOSWorld.placeableLayer.GetPlaceable(new Point(x, y));

        if (placeable != null && !occupiedPlaceables.Contains(placeable.UniqueID))
        {
            placeable.OnEntityEnter(this);
            occupiedPlaceables.Add(placeable.UniqueID);
        }
    }

    public override void OnPlaceableTriggerExit(Int32 x, Int32 y)
    {
        if (!invokePlaceableTrigger) return;

        var placeable = EOSWorld.placeableLayer.GetPlaceable(new Point(x, y));

        if (placeable != null && occupiedPlaceables.Contains(placeable.UniqueID))
        {
            placeable.OnEntityExit(this);
            occupiedPlaceables.Remove(placeable.UniqueID);
        }
    }
	
	/// <summary>
	/// Routes this entity's health to the shared boss bar in update; kill clears that bar.
	/// </summary>
	public bool useBossHealthBar = false;
	
	/// <summary>
	/// Created in the constructor and drawn in drawOverlay.
	/// </summary>
	public PlayerChat Chat;
}
