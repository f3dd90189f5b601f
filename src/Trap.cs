/*
 * Runs a server-driven trap that steps through cooldown, activating, firing and resetting, with
 * each step scheduling its next OnUpdate through DelayUpdate. With a positive activeTime the trap
 * fires on a clock-based cycle in SyncUpdate; otherwise bear traps and energy drains trigger on
 * their occupants, and other types trigger on the nearest target in range. State changes in the
 * update logic go through UpdateAnimation, which on the server broadcasts the animation and state
 * that OnReceiveMessage applies on clients. State is saved to the placeable and, inside a dungeon
 * room, to the room as well. Destruction adds a particle burst and possible loot.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using UnityEngine;
using System.IO;

[Factory("Placeables", "Trap")]
public class Trap : PlaceableScript

{
	/// <summary>
	/// Shared by all traps; rolls the loot chance in OnDamageDestroyed.
	/// </summary>
	static System.Random random = new System.Random();

	/// <summary>
	/// The integer values are saved in custom data, sent in animation messages and used as sound
	/// indices in PlaySound: 1 destroyed, 2 cooldown, 3 activating, 4 firing, 5 resetting.
	/// </summary>
	enum State {
		inactive,
		destroyed,
		cooldown,
		activating,
		firing,
		resetting
	}

	/// <summary>
	/// Written as the first byte of each trap message and read back first in OnReceiveMessage.
	/// </summary>
	enum TrapMessageType {
		FireProjectile = 0,
		Animation = 2
	}

	private State state;
	private TrapData trapData;
	/// <summary>
	/// Firing share of a timed cycle; any value above zero makes OnUpdate hand control to
	/// SyncUpdate.
	/// </summary>
	private float activeTime;
	/// <summary>
	/// Rest share of a timed cycle; in one-shot traps it also decides between resetting and
	/// removal.
	/// </summary>
	private float resetTime;
	/// <summary>
	/// Offset added to the clock, so traps with different delays fire at different moments.
	/// </summary>
	private float delayTime;

	/// <summary>
	/// Fixed ten-slot buffer reused by GetNearestTarget, so at most ten entities are checked per
	/// search.
	/// </summary>
	private Entity[] nearEntities = new Entity[10];

	private DungeonRoom room;
	private Dungeon dungeon;

	EParticleEmitter pEm;

	DynamicPointLight lightSource;

	/// <summary>
	/// Equals State.cooldown's value and is the default when no state was saved outside a room.
	/// </summary>
	const int STATE_COOLDOWN = 2;

	public Trap() {

	}

	public override void OnInit() {
		// trapData must be set before OnUpdate, LoadCustomData or GetNearestTarget read it.
		trapData = (TrapData)placeable.data;

		this.UpdateAnimation ("cooldown");
		this.state = State.cooldown;

		placeable.world.placeableLayer.DelayUpdate(placeable, 1.0); //Check activation conditions
		placeable.Solid = false;
	}

	public override void OnPlaced(PlayerEntity placer) {
		this.state = State.cooldown;
		this.UpdateAnimation ("cooldown");
		// Non-recoverable traps can't be removed by players; CanRemove checks the same flag.
		if(!placeable.data.recoverable) {
			placeable.removeable = false;
		}
	}

	public override void OnPreSave() {
		// State goes into custom data before the base save runs, so the save includes it.
		this.SaveCustomData();
		base.OnPreSave();
	}

	public override void OnPostLoad() {
		if(EGame.i == null) return;
		if(gc.net.IsClient) return;

		base.OnPostLoad();

		this.LoadCustomData();
	}

	public override void OnDungeonPlayerEnter(PlayerEntity player) {
		if(EGame.i == null) return;
		if(gc.net.IsClient) return;

		// Dungeon and room are cached first, so LoadCustomData reads the state from the room
		// record instead of the placeable.
		base.OnAllocated();
		this.dungeon = placeable.getDungeon();
		this.room = placeable.getDungeonRoom();

		this.LoadCustomData();
	}

	public override void OnDeallocated () {
		// Saves the state when the trap is deallocated, so the next load restores it.
		this.SaveCustomData();
	}
		
	public override void OnUpdate() {
		if(gc.net.IsClient) return;

		// Disabled traps only show the destroyed animation, if they have one, and do nothing else.
		if(placeable.IsDisabled) {
			if(placeable.animations.ContainsKey("destroyed")) this.UpdateAnimation("destroyed");
			return;
		}

		// Timed traps skip all of the trigger logic below.
		if(this.activeTime > 0) {
			this.SyncUpdate();
			return;
		}

		// The activate animation has ended, so firing starts and the next update waits for one
		// full firing animation.
		if(this.state == State.activating) {
			this.state = State.firing;
			this.UpdateAnimation("firing");
			placeable.world.placeableLayer.DelayUpdate(placeable, placeable.currentAnimation.sequence.Length * placeable.currentAnimation.frameTime);
			return;
		}

		if(this.state == State.resetting) {
			this.state = State.cooldown;
			this.UpdateAnimation("cooldown");
			return;
		}

		if(this.state == State.cooldown) {
			// Bear traps and energy drains trigger when something occupies their tiles and strike
			// at once; other types trigger on the nearest target in range and act on the next
			// update.
			if(this.trapData.trapType == TrapType.BearTrap || this.trapData.trapType == TrapType.EnergyDrain) {
				if(placeable.occupying.Count > 0) {
					this.state = State.firing;
					this.UpdateAnimation("firing");
					placeable.world.placeableLayer.DelayUpdate(placeable, trapData.fireTime);

					this.DoFiringBehavior();
				}
			} else {
				Entity nearestTarget = this.GetNearestTarget();
				if(nearestTarget == null) return;

				this.state = State.firing;
				this.UpdateAnimation("firing");
				placeable.world.placeableLayer.DelayUpdate(placeable, trapData.fireTime);
			}
			return;
		}

		if(this.state == State.firing) {
			// Rescheduled before firing; the clamp keeps the wait between 1 and 120 even when
			// fireTime is 0.
			placeable.world.placeableLayer.DelayUpdate(placeable, Mathf.Clamp(trapData.fireTime, 1f, 120f));

			this.DoFiringBehavior();


			// A fireTime of 0 makes the trap one-shot: it resets when resetTime is positive and
			// otherwise removes itself. Any other trap keeps firing until its tiles are empty.
			if(trapData.fireTime == 0) {
				if(this.resetTime > 0) {
					this.ResetAnimation();
				} else {
					placeable.world.placeableLayer.RemovePlaceable(placeable, true, false, null);
				}
			} else if(placeable.occupying.Count == 0) {
				this.ResetAnimation();
			}

			return;
		}
	}

	public override void OnVisibleUpdate() {
		// After the light exists the whole block is skipped, so the color is also applied only
		// once.
		if(this.lightSource == null && placeable.data.emitLight > 0) {

			if(this.lightSource == null)
				this.lightSource = placeable.world.nLighting.CreatePointLight(placeable.Middle, placeable.data.radiusLight, placeable.data.emitLight);

			string val = string.Empty;
			placeable.data.customData.getString("EmitColor", out val, string.Empty);
			// EmitColor is read as six hex digits in RRGGBB order; e.g. FF8000 gives 255, 128, 0
			// with full alpha.
			if(val != string.Empty) {
				byte red = byte.Parse(val.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
				byte green = byte.Parse(val.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
				byte blue = byte.Parse(val.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

				this.lightSource.color = new Color32(red, green, blue, 255);
			}
		}
	}

	private void SyncUpdate() {
		// Finishes a pending activate or reset step before the cycle check below.
		if(this.state == State.activating) {
			this.state = State.firing;
			this.UpdateAnimation("firing");
			placeable.world.placeableLayer.DelayUpdate(placeable, this.trapData.fireTime);
		}

		if(this.state == State.resetting) {
			this.state = State.cooldown;
			this.UpdateAnimation("cooldown");
		}

		// One cycle spans activeTime plus resetTime and is at least 1, so the modulo never divides
		// by zero.
		int syncAverage = Mathf.Max(1, (int)(this.activeTime + this.resetTime));

		// With activeTime 3, resetTime 2 and delayTime 1 the cycle is 5. At clock 10, 11 % 5 = 1
		// is not above 3, so the trap fires; at clock 13, 14 % 5 = 4 is above 3, so it resets.
		if(((int)(gc.system.Time + this.delayTime)) % (syncAverage) > this.activeTime) {
			//Reset with anim
			if(this.state == State.firing) {
				if(placeable.animations.ContainsKey("reset")) {
					this.state = State.resetting;
					this.UpdateAnimation("reset");
					placeable.world.placeableLayer.DelayUpdate(placeable, placeable.currentAnimation.sequence.Length * placeable.currentAnimation.frameTime);
				} else {
					this.state = State.cooldown;
					this.UpdateAnimation("cooldown");
				}

			}
			return;
		}

		// With an activate animation the trap waits for it and fires on a later update; without
		// one it switches to firing and fires in this same call.
		if(this.state == State.cooldown) {
			if(placeable.animations.ContainsKey("activate")) {
				this.state = State.activating;
				this.UpdateAnimation("activate");
				placeable.world.placeableLayer.DelayUpdate(placeable, placeable.currentAnimation.sequence.Length * placeable.currentAnimation.frameTime);
				return;
			} else {
				this.state = State.firing;
				this.UpdateAnimation("firing");
				placeable.world.placeableLayer.DelayUpdate(placeable, this.trapData.fireTime);
			}
		}

		// Damage is applied only while some target is within activationRange.
		Entity nearestTarget = this.GetNearestTarget();
		if(nearestTarget == null) return;

		this.DoFiringBehavior();

		return;
	}

	private void ResetAnimation() {
		if(placeable.animations.ContainsKey("reset")) {
			this.state = State.resetting;
			this.UpdateAnimation("reset");
			placeable.world.placeableLayer.DelayUpdate(placeable, placeable.currentAnimation.sequence.Length * placeable.currentAnimation.frameTime);
		} else {
			this.state = State.cooldown;
			this.UpdateAnimation("cooldown");
		}
	}

	private void DoFiringBehavior() {
		switch(this.trapData.trapType) {
		case TrapType.BearTrap: {
			// Skips killed occupants and occupants farther than activationRange from the trap's
			// middle.
			for (int i = 0; i < placeable.occupying.Count; i++) {
					if(placeable.occupying [i]._killed)
						continue;
					if (Vector2.Distance (placeable.occupying [i].pos, placeable.Middle) > trapData.activationRange)
						continue;
					placeable.occupying [i].receiveDamage (trapData.damageType, trapData.trapDamage, null, DamageInfo.None, true);
					placeable.occupying[i].ManualBonk();
					if (trapData.knockbackForce > 0) {

						// Pushes the occupant away from the trap's middle, scaled by
						// knockbackForce.
						Vector2 dir = (placeable.occupying [i].pos - placeable.Middle).normalized * trapData.knockbackForce;

						placeable.occupying[i].Knockback (dir);
					}
					if (!placeable.occupying[i].Death.Downed) {
						// Offline only the local camera shakes; online the occupant's player link
						// is also sent a shake.
						if (!gc.net.IsConnected) {
							gc.system.ShakeCamera (0.1f, 1f);
						} else {
							placeable.occupying [i].playerLink.SendShake (0.1f, 1f);
							gc.system.ShakeCamera (0.1f, 1f);
						}
					}
				}

				break;
			}

		case TrapType.Spawner: {
				CreatureData toSpawn = EGame.i.getDatabase().getTangible<CreatureData>(trapData.projectileGUID);
				if(toSpawn == null) {
					Debug.Log("Tried to spawn from a tangible that's null. GUID: " + trapData.projectileGUID);
					return;
				}

				// projectileSpeed is used here as the number of creatures spawned at the trap's
				// middle.
				for(int i=0; i<trapData.projectileSpeed; i++) {
					EGame.i.getCreatureFactory().Create(toSpawn, placeable.world, placeable.Middle.x, placeable.Middle.y, false);					
				}

				break;
			}

		case TrapType.TurretSingle:
			{
				break;
			}
		case TrapType.EnergyDrain: {
			for (int i = 0; i < placeable.occupying.Count; i++) {
					if(placeable.occupying [i]._killed)
						continue;
					// Energy drain uses a fixed range of 2 instead of activationRange.
					if (Vector2.Distance (placeable.occupying [i].pos, placeable.Middle) > 2f)
						continue;
					placeable.occupying [i].drainEnergy(trapData.trapDamage, null);
					if (!placeable.occupying[i].Death.Downed) {
						if (!gc.net.IsConnected) {
							gc.system.ShakeCamera (0.1f, 1f);
						} else {
							placeable.occupying [i].playerLink.SendShake (0.1f, 1f);
							gc.system.ShakeCamera (0.1f, 1f);
						}
					}
				}

				break;
			}
		}
	}


	public override void OnDamageDestroyed() {
		if(this.lightSource != null) {
			placeable.world.nLighting.RemoveLightSource(this.lightSource);
		}
		this.lightSource = null;

		// The destroyed state is saved so that LoadCustomData removes the trap on the next load.
		this.state = State.destroyed;
		this.SaveCustomData();
		this.PlaySound(-1);

		string emitterGUID = string.Empty;
		placeable.data.customData.getString("EmitterGUID", out emitterGUID, string.Empty);
		if(emitterGUID != string.Empty) {
			ParticleEmitterData emitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>(emitterGUID);
			if(emitterData != null && placeable.world != null) {
				this.pEm = placeable.world.overParticleManager.CreateGlobalEmitter(placeable.Middle, emitterData);

				this.pEm.Enabled = true;
				// The emitter is created on clients too, before the server-only loot section.
				this.pEm.lifeTime = 1.0f;
			}
		}

		string tableGUID = string.Empty;


		if(gc.net.IsClient) return;
		// A lootChance of 0 gives no drops; otherwise an item drops when a roll in [0,1) is at or
		// below the chance.
		if(this.trapData.lootChance != 0 && (float)random.NextDouble() <= this.trapData.lootChance) {		
			NestedLootTableData lootTable = null;

			// In a dungeon world only the room's loot table is used, and the method ends here even
			// when no dungeon or table is found.
			if(placeable.world is EdgeAlternateWorld && ((EdgeAlternateWorld)placeable.world).dungeonID != 0) {
				int dungeonID = ((EdgeAlternateWorld)placeable.world).dungeonID;

				Dungeon dungeon = EGame.i.getOverworld().dungeonManager.GetDungeon((ushort)dungeonID);
				if(dungeon != null) {
					lootTable = EGame.i.getDatabase().getTangible<NestedLootTableData>(dungeon.GetRoomLootTable(((EdgeAlternateWorld)placeable.world).roomID));
					if(lootTable != null) {
						List<Item> items = lootTable.getLoot(1, 000);
						for(int i=0; i<items.Count; i++) {
							WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, items[i]);
						}
					}
				}
				return;
			}

			// In world 3, a predefined event at the trap's first tile with a non-empty AlcovTable
			// supplies the loot instead; otherwise the trap's own list is used.
			if(placeable.world.worldID == 3) {
				EdgeOverworld overworld = EGame.i.getOverworld();
				PredefinedEvent predefinedEvent = overworld.predefinedEventManager.GetPredefinedEvent(placeable.area[0].x, placeable.area[0].y);
				if(predefinedEvent != null) {
					string alcovGUID = predefinedEvent.data.GetCustomString("AlcovTable");
						if(alcovGUID != string.Empty) {
						lootTable = EGame.i.getDatabase().getTangible<NestedLootTableData>(alcovGUID);
						if(lootTable != null) {
							List<Item> items = lootTable.getLoot(1, 000);
							for(int i=0; i<items.Count; i++) {
								WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, items[i]);
							}
						}
						return;
					}			
				}
			}

			// Each nested entry drops its own quantity from its own table; missing tables are
			// skipped.
			if(this.trapData.nestedLootList != null && this.trapData.nestedLootList.Length > 0) {
				for(int i=0; i<this.trapData.nestedLootList.Length; i++) {
					lootTable = EGame.i.getDatabase().getTangible<NestedLootTableData>(this.trapData.nestedLootList[i].tableGUID);
					if(lootTable == null) continue;

					List<Item> items = lootTable.getLoot(this.trapData.nestedLootList[i].quantity, 000);
					for(int j=0; j<items.Count; j++) {
						WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, items[j]);
					}
				}
			}
		}
	}

	public override void OnRemoved() {
		if(this.lightSource != null) {
			placeable.world.nLighting.RemoveLightSource(this.lightSource);
		}
		this.lightSource = null;

	}

	public void FireProjectile(Entity nearestTarget) {

		ProjectileData projectileData = EGame.i.getDatabase().getTangible<ProjectileData>(this.trapData.projectileGUID);

		if (projectileData == null) {
			return;
		}

		// When the animation is flipped, the x offset is mirrored around the middle.
		Vector2 spawnPos = placeable.Middle + this.trapData.projectileStartOffset;
		if(placeable.currentAnimation.flipX) {
			spawnPos.x = (placeable.Middle.x - this.trapData.projectileStartOffset.x);
		}
		Vector2 fireForward;
		ProjectileConfig projectileConfig;

		// The direction is taken before the ceiling shift below, so it aims from the unshifted
		// spawn point.
		fireForward = (nearestTarget.pos - spawnPos).normalized;
		if (this.placeable.fixtureType == FixtureType.Ceiling)
		{
			spawnPos.y = placeable.Middle.y + 2f;
		}
		projectileConfig = new ProjectileConfig()
		{
			position = spawnPos,
			muzzleForward = fireForward,
			fireSpeed = (this.trapData.projectileSpeed),
			maxLifeTime = 3f,
			brightness = 0.78f,
			lightRadius = 3f,
			AoEDamage = Mathf.RoundToInt((float)(this.trapData.trapDamage / 2)),
			damageRange = (this.trapData.trapDamageRange)
		};
	
		this.FireProjectile(projectileData, projectileConfig);
	}

	public void FireProjectile(ProjectileData projectileData, ProjectileConfig projectileConfig) {
	}
		
	protected void FireProjectileReceived(NetIncomingMessage msg) {
	}
		
	public override void OnReceiveMessage(NetIncomingMessage msg)
	{
		// The fields come in the order UpdateAnimation writes them: type byte, animation name,
		// flip flag, pad bits, then state as an int.
		TrapMessageType trapMessageType = (TrapMessageType)msg.ReadByte ();
		switch (trapMessageType) {
		case TrapMessageType.FireProjectile:
				this.FireProjectileReceived (msg);
			break;
		case TrapMessageType.Animation:
			this.UpdateAnimation (msg.ReadString ());
			placeable.currentAnimation.flipX = msg.ReadBoolean ();
			msg.ReadPadBits ();
			// The received state becomes the sound index, so clients play it even though
			// PlaySound(-1) returns early on clients.
			this.PlaySound (msg.ReadInt32 ());
			break;
		}
	}

	private void UpdateAnimation(string newAnim) {
		if(EGame.i == null) return;

		// The sound plays only when the animation actually changes, and it follows the current
		// state, so callers set the state before calling this.
		if(placeable.animations.ContainsKey(newAnim) && placeable.currentAnimation != placeable.animations[newAnim]) {
			placeable.currentAnimation = placeable.animations[newAnim];
			placeable.currentAnimation.rewind();

			this.PlaySound(-1);
		}

		// The server broadcasts on every call, including when the animation is unchanged or
		// missing.
		if(gc.net.IsServer) {
			NetOutgoingMessage om = gc.net.CreateMessage(NetMessageType.ReceiveData);
			om.Write ((byte)TrapMessageType.Animation);
			om.Write(newAnim);
			om.Write(placeable.currentAnimation.flipX);
			om.WritePadBits();
			om.Write((int)this.state);
			placeable.SendMessage(om, true);
		}
	}

	private void PlaySound(int whichSound = -1) {
		// -1 stands for the current state; clients play only explicit indices, which come from
		// server messages.
		if(whichSound == -1 && gc.net.IsClient) return;
		if(whichSound == -1) whichSound = (int)this.state;

		// Sounds play only when the trap's world is the current world.
		if(EGame.i.currentWorld != placeable.world)
			return;

		string sound = string.Empty;
		switch(whichSound) {
		case 3:
			//active
			placeable.data.customData.getString("CooldownSound", out sound, string.Empty);		
			break;
		case 2:
			//cooldown
			placeable.data.customData.getString("ActivateSound", out sound, string.Empty);
			break;
		case 1:
			//internal destroyed
			placeable.data.customData.getString("ActiveSound", out sound, string.Empty);
			break;
		case 4:
			placeable.data.customData.getString("ExplosionSound", out sound, string.Empty);
			break;
		case 5:
			placeable.data.customData.getString("ResetSound", out sound, string.Empty);
			break;
		}

		if(sound != string.Empty) {
			SoundData soundData = EGame.i.getDatabase().getTangible<SoundData>(sound);
			if(soundData != null) {
				SoundInstance instance = gc.system.sound.Play(soundData, placeable.Middle);
				instance.loop = false;
			}
		}
	}

	private Entity GetNearestTarget() {
		Entity nearestEntity = null;
		float distance = 0f;
		// Starts at twice the range, so the first entity that passes the range check becomes the
		// nearest.
		float minDistance = trapData.activationRange * 2;

		Vector2 newPoint = placeable.Middle + trapData.checkOffset;

		// Searches a fixed radius of 10 around the offset check point, then filters by
		// activationRange.
		placeable.world.getEntitiesInRange(newPoint, 10f, null, ref this.nearEntities);
		for(int i=0; i<this.nearEntities.Length; i++) {
			// The first empty slot ends the scan.
			if(this.nearEntities[i] == null) break;

			if(trapData.playerOnly && this.nearEntities[i].entityTypeID != (int)EntityType.Player)
				continue;

			distance = Vector2.Distance(this.nearEntities[i].pos, newPoint);
			if(distance > trapData.activationRange)
				continue;

			if(distance < minDistance) {
				minDistance = distance;
				nearestEntity = this.nearEntities[i];
			}
		}

		return nearestEntity;
	}

	public override void OnWorldReady() {
		base.OnWorldReady();

	}

	public override bool CanRemove(PlayerEntity remover) {
		if(placeable.data.recoverable) {
			return true;
		}

		return false;
	}

	private void SaveCustomData() {
		// The state is always stored on the placeable; inside a room it is also stored on the room
		// under a key built from the first tile, e.g. tile (12, 7) gives 12x7State.
		placeable.customData.set("State", (int)this.state);

		if(this.room == null) return;
		string key = placeable.area[0].x + "x" + placeable.area[0].y;
		this.room.customData.add(key + "State", (int)this.state);
	}

	private void LoadCustomData() {
		int val;
		// Each timing value is read as a float and then as an int; only ResTime falls back to
		// trapData.resetTime when neither is found.
		if(!placeable.customData.get<float>("ActTime", out this.activeTime)) {
			if(placeable.customData.get<int>("ActTime", out val)) {
				this.activeTime = (float)val;
			}
		}
		if(!placeable.customData.get<float>("ResTime", out this.resetTime)) {
			if(placeable.customData.get<int>("ResTime", out val)) {
				this.resetTime = (float)val;
			} else {
				this.resetTime = this.trapData.resetTime;
			}
		}
		if(!placeable.customData.get<float>("DelayTime", out this.delayTime)) {
			if(placeable.customData.get<int>("DelayTime", out val)) {
				this.delayTime = (float)val;
			}
		}

		// Outside a room a missing state defaults to cooldown; inside a room the stored value is
		// used as read.
		if(this.room == null) {
			if(!placeable.customData.get<int>("State", out val)) {
				val = STATE_COOLDOWN;
			}
			this.state = (State)val;
		} else {
			string key = placeable.area[0].x + "x" + placeable.area[0].y;
			this.room.customData.get<int>(key + "State", out val);

			this.state = (State)val;
		}

		// A trap saved as destroyed is removed on load, and inactive becomes cooldown so the trap
		// can trigger.
		if(this.state == State.destroyed) {
			placeable.world.placeableLayer.RemovePlaceable(placeable, true, false, null);
		}

		if(this.state == State.inactive) {
			this.state = State.cooldown;
		}
	}

	public override void OnReset() {
		// A reset reloads timing and state through the same server-only path as a load.
		this.OnPostLoad();
	}
}
