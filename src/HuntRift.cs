/*
 * Runs a hunt event for a rift: the server picks a creature from a loot table, spawns it once a
 * player is in range, and keeps quest goals updated for nearby players. Clients only turn off tile
 * locking and the circle, then leave every other step to the server. activePlayers, pruned by
 * distance, get quest updates and a failed state if the rift goes before a kill, while
 * participatingPlayers, anyone who damaged the creature, share the loot. The kill arrives through
 * the creature's event handler, which hands out loot and removes the rift.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Factory("Rifts", "Hunt")]
public class HuntRift : RiftBehaviour {

	/// <summary>
	/// Players inside the rift range or who hit the creature; OnUpdate drops them beyond 1.1 times
	/// the range.
	/// </summary>
	List<PlayerEntity> activePlayers = new List<PlayerEntity>();
	/// <summary>
	/// Everyone who damaged the creature; never pruned, and the only players given loot.
	/// </summary>
	List<PlayerEntity> participatingPlayers = new List<PlayerEntity>();

	/// <summary>
	/// Set on the kill so OnRemove skips failing quests and goal updates report completion.
	/// </summary>
	private bool murdered = false;

	private float huntTime = (2.0f * 60.0f);

	/// <summary>
	/// OnUpdate runs its body only when updateTimer expires, and scans for players only when
	/// playerSearchTimer has also expired.
	/// </summary>
	private Timer playerSearchTimer = new Timer(5);
	private Timer updateTimer = new Timer(1);
	
	private Vector2 centerV2;

	private string questGUID = string.Empty;
	private string creatureGUID = string.Empty;

	/// <summary>
	/// Spawned by OnUpdate and killed in OnRemove; auto cleanup is turned off so its lifetime
	/// follows the rift.
	/// </summary>
	private Creature huntTarget;

	public override void OnCreate() {
		Debug.Log("HuntRift OnCreate called for: " + rift.riftData.guid);
		
		rift.lockTiles = false;
		rift.ShowCircle = false;

		centerV2.x = rift.Point.x;
		centerV2.y = rift.Point.y;
		
		if (gc.net.IsClient) {
			return;
		}
		
		string tableGUID = string.Empty;
		rift.riftData.customData.getString("lootTableGUID", out tableGUID, string.Empty);
		
		// A missing table key or an empty table removes the rift at once.
		if (tableGUID == string.Empty) {
			Debug.Log("No loot table GUID set on rift. Rift cannot function");
			rift.Remove();
			return;
		}
		
		LootTableData table = EGame.i.getDatabase().getTangible<LootTableData>(tableGUID);
		creatureGUID = table.GetRandomGUID();
		
		if (string.IsNullOrEmpty(creatureGUID)) {
			Debug.Log("Table has 0 entries, cannot spawn a creature. Rift cannot function");
			rift.Remove();
			return;
		}

		// Defaults are quest "questRift" and 120 seconds of hunt time.
		rift.riftData.customData.getString("questGUID", out questGUID, "questRift");

		rift.riftData.customData.getFloat("huntTime", out huntTime, (float)(2.0f * 60.0f));

		rift.spawnChest = false;
	}
	
	public override void OnRemove() {
		base.OnRemove();
		
		if (gc.net.IsClient) {
			return;
		}
		
		if (huntTarget != null) {
			huntTarget.kill();
		}

		for (int i = 0; i < activePlayers.Count; i++) {
			Quest quest = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
			if (quest != null && !this.murdered) {
				RiftQuest scriptQuest = (RiftQuest)quest.script;
				scriptQuest.UpdateRiftState(rift, quest, QuestState.Failed);
			}
		}
	}

	/// <summary>
	/// Returns true on every path. The damage parameter must be an object array with the attacker
	/// at index 2; a player attacker joins both lists, and any hit with under 60 seconds left adds
	/// 30, so 45 becomes 75.
	/// </summary>
	private bool huntTarget_onEntityEvent(Entity entity, EntityEvent evt, object parameter) {
		if (gc.net.IsClient) {
			return true;
		}

		if (evt == EntityEvent.receiveDamage && parameter != null) {
			EoSEntity committer = (EoSEntity)((object[])parameter)[2];
			
			if (committer != null) {
				if (committer.entityTypeID == (int)EntityType.Player) {
					PlayerEntity player = (PlayerEntity)committer;
					if (!activePlayers.Contains(player)) {
						activePlayers.Add(player);
					}

					if (!participatingPlayers.Contains(player)) {
						participatingPlayers.Add(player);
					}
				}
			}

			if (rift.timeLeft < 60) {
				rift.SetTimeLeft((float)rift.timeLeft + 30.0f);
			}
		}
		
		if (evt == EntityEvent.murdered) {
			this.murdered = true;

			// One loot roll is shared: each participant is offered every item, and anything that
			// does not fit drops at that player's position.
			List<Item> drops = rift.riftData.getLoot();

			for (int i = 0; i < participatingPlayers.Count; i++) {
				for (int j = 0; j < drops.Count; j++) {
					if (!participatingPlayers[i].insertItem(drops[j], true)) {
						WorldItem.CreateWorldItem(participatingPlayers[i].pos.x, participatingPlayers[i].pos.y, participatingPlayers[i].currentWorld, drops[j]);
					}
				}
			}

			// Called after murdered is set, so OnRemove skips the failure update.
			rift.Remove(true);
		}

		return true;
	}
	
	public override void OnUpdate() {
		base.OnUpdate();
		
		if (gc.net.IsClient) {
			return;
		}
		
		if (!updateTimer.expired()) {
			return;
		}
		updateTimer.reset();
		
		if (playerSearchTimer.expired()) {
			playerSearchTimer.reset();
			Entity[] entities = new Entity[16];
			// The returned count says how many leading buffer entries to read.
			int total = rift.world.getEntitiesInRange(centerV2, rift.Range, null, ref entities);
			for (int i = 0; i < total; i++) {
				if (entities[i].entityTypeID == (int)EntityType.Player) {
					PlayerEntity player = (PlayerEntity)entities[i];
					if (!activePlayers.Contains(player)) {
						activePlayers.Add(player);
					}
				}
			}
		}

		// spawn the creature that needs to be hunted
		if (huntTarget == null && activePlayers.Count > 0) {
			// Spawn distance is the range clamped to 10..50, so range 5 uses 10 and 80 uses 50; if
			// no spot is found the rift is removed.
			huntTarget = rift.SafeSpawn(creatureGUID, 0.0f, Mathf.Clamp(rift.Range, 10, 50), 0.0f, 0.0f);
			if (huntTarget == null) {
				Debug.Log("Could not find a position to spawn 'huntTarget' - Rift cannot function");
				rift.Remove();
				return;
			}
			huntTarget.onEntityEvent += huntTarget_onEntityEvent;
			huntTarget.allowAutoCleanup = false;
		}

		// Leavers are collected and removed after the loop so the list is not changed while
		// indexed; with range 20, anyone beyond 22 leaves.
		List<PlayerEntity> removes = new List<PlayerEntity>();
		for (int i = 0; i < activePlayers.Count; i++) {
			if (Vector2.Distance(centerV2, activePlayers[i].pos) > rift.Range * 1.1f) {
				removes.Add(activePlayers[i]);
			} else {
				Quest questInstance = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
				if (questInstance == null) {
					// Players without the quest get it added, then it is fetched again.
					activePlayers[i].Stats.quests.AddQuest(questGUID, 0);
					questInstance = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
				}

				if (questInstance != null) {
					RiftQuest scriptQuest = (RiftQuest)questInstance.script;
					scriptQuest.RiftSetup(rift, questInstance);
					scriptQuest.UpdateRiftState(rift, questInstance, QuestState.Active);
					
					// huntTarget is non-null here because a failed spawn returned above; goal 0
					// names the creature, 1 gives direction, 2 the remaining time.
					scriptQuest.UpdateRiftGoal(rift, questInstance, 0, "Hunt: " + huntTarget.data.name, this.murdered);
					
					string direction = "You're ";
					
					// "below" is picked when the player's y exceeds the creature's and "right of"
					// when its x does; a player at (10, 5) and creature at (4, 2) gives "You're
					// below right of ".
					if (activePlayers[i].pos.y > huntTarget.pos.y) {
						direction = "You're below ";
					}
					
					if (activePlayers[i].pos.x > huntTarget.pos.x) {
						direction += "right of ";
					} else {
						direction += "left of ";
					}
					
					scriptQuest.UpdateRiftGoal(rift, questInstance, 1, "Proximity: " + direction, this.murdered);
					scriptQuest.UpdateRiftGoal(rift, questInstance, 2, "Seconds Remaining: " + rift.Time, this.murdered);

					scriptQuest.UpdateMarkedGUID(rift, questInstance, huntTarget.data.guid);
				}
			}
		}
		
		for (int i = 0; i < removes.Count; i++) {
			activePlayers.Remove(removes[i]);
		}
	}
}
