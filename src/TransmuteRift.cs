/*
 * Runs a server-side rift event that spawns a TransmutePlatform, rolls which item it consumes and
 * produces, and keeps the quests of players who use it up to date. OnCreate reads the rift's
 * custom data, picks input and output GUIDs from loot tables, rolls inputPerUse and maxUses, and
 * copies all four onto the platform. The platform calls OnPlatformActivated after each activation,
 * which records the player and syncs maxUses; when the count reaches zero the rift removes itself.
 * OnUpdate refreshes each recorded player's quest on a timer, and OnRemove kills the platform and
 * then completes or fails those quests depending on whether the uses ran out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Factory("Rifts", "Transmute")]
public class TransmuteRift : RiftBehaviour

{
	/// <summary>
	/// Assigned only on the server, and stays null if the spawn returns nothing.
	/// </summary>
	private TransmutePlatform platform;
	private int finaleCreatures;
	private bool murdered;
	private Vector2 centerV2;
	/// <summary>
	/// Players who activated the platform at least once, each listed once; they get the quest
	/// updates and the final quest result.
	/// </summary>
	List<PlayerEntity> activePlayers = new List<PlayerEntity>();
	/// <summary>
	/// Grows by one entry on every activation that changed the use count, so the same player can
	/// appear more than once.
	/// </summary>
	List<PlayerEntity> participatingPlayers = new List<PlayerEntity>();
	Timer playerSearchTimer = new Timer(5.0);
	Timer updateTimer = new Timer(1.0);
	string inputGUID = string.Empty;
	string outputGUID = string.Empty;
	float timeLeft = 120f;
	string questGUID = string.Empty;
	/// <summary>
	/// Copy of the platform's remaining uses, kept in step by OnPlatformActivated.
	/// </summary>
	int maxUses = 100;
	int inputPerUse = 5;

	Item inputItem;
	Item outputItem;

	System.Random random = new System.Random();

	public TransmuteRift() {

	}

	public override void OnCreate() {

		Debug.Log("Rift OnCreate " + this.rift.riftData.guid);

		this.rift.lockTiles = false;
		this.rift.ShowCircle = false;

		// The center is set on clients too, before the server-only section starts.
		this.centerV2.x = this.rift.Point.x;
		this.centerV2.y = this.rift.Point.y;
		if(gc.net.IsClient) return;
		Debug.Log("Rift OnCreate Server Side");

		string platformGUID = string.Empty;

		// Without a PlatformGUID entry the rift removes itself at once; an empty or absent
		// InputTableGUID below does the same.
		if(this.rift.riftData.customData.getString("PlatformGUID", out platformGUID, string.Empty)) {
			Creature platformCreature = this.rift.SafeSpawn(platformGUID, 0f, 50f, this.centerV2.x, this.centerV2.y);
			if(platformCreature != null) {
				this.platform = platformCreature.script as TransmutePlatform;
				this.platform.rift = this.rift;
			}
		} else {
			this.rift.Remove(false);
			return;
		}

		string tableGUID = string.Empty;


		this.rift.riftData.customData.getString("InputTableGUID", out tableGUID, string.Empty);
		if(tableGUID == string.Empty) {
			this.rift.Remove(false);
			return;
		}

		LootTableData inputTable = EGame.i.getDatabase().getTangible<LootTableData>(tableGUID);
		this.inputGUID = inputTable.GetRandomGUID();
		
		this.inputItem = new Item(){TangibleGUID = this.inputGUID, Charges = 1};

		tableGUID = string.Empty;
		this.rift.riftData.customData.getString("OutputTableGUID", out tableGUID, string.Empty);

		LootTableData outputTable = EGame.i.getDatabase().getTangible<LootTableData>(tableGUID);
		// An empty OutputTableGUID leaves outputGUID empty, which makes OnUpdate use the layout
		// without an output item.
		if(tableGUID != string.Empty) {
			this.outputGUID = outputTable.GetRandomGUID();
			this.outputItem = new Item(){TangibleGUID = this.outputGUID, Charges = 1};
		}

		this.rift.riftData.customData.getString("QuestGUID", out this.questGUID, "tutorialRiftQuest");
		this.rift.riftData.customData.getFloat("Time", out this.timeLeft, 120f);


		this.platform.inputGUID = this.inputGUID;
		this.platform.outputGUID = this.outputGUID;

		// A death or kill of the platform removes the rift through transmuter_onEntityEvent.
		this.platform.scriptedEntity.onEntityEvent += new OnEntityEvent(this.transmuter_onEntityEvent);	

		int useMin = 1;
		int useMax = 5;
		// The same two locals are reused for the max-uses range further down.
		this.rift.riftData.customData.getInt("UseMin", out useMin, 1);
		this.rift.riftData.customData.getInt("UseMax", out useMax, 5);
		this.inputPerUse = random.Range(useMin, useMax);

		this.rift.riftData.customData.getInt("MaxUsesMin", out useMin, 100);
		this.rift.riftData.customData.getInt("MaxUsesMax", out useMax, 250);
		this.maxUses = random.Range(useMin, useMax);

		// Rift and platform start from the same maxUses, so the first activation that converts
		// anything makes the two counts differ.
		this.platform.inputPerUse = this.inputPerUse;
		this.platform.maxUses = this.maxUses;

		Debug.Log("UseMin " + this.inputPerUse + " Max Uses " + this.maxUses);

		this.rift.SetPhase(2);
		this.rift.SetTimeLeft(this.timeLeft);
		this.rift.winOnTimeOut = false;
	}

	public override void OnRemove() {
		// base.OnRemove also runs on clients; everything after the check runs on the server only.
		base.OnRemove();
	
		if(gc.net.IsClient) return;

		if(this.platform != null) {
			this.platform.scriptedEntity.kill();

			Debug.Log("Rift Removed Naturally2");

			//Remove active quests
			for(int i=0; i<this.activePlayers.Count; i++) {
				Quest quest = this.activePlayers[i].Stats.quests.GetActiveQuest(this.questGUID);
				if(quest == null) continue;

				// Quests complete only when all uses were spent; otherwise they are marked failed
				// and aborted.
				if(this.maxUses <= 0) {
					quest.SetState(QuestState.Complete);
					this.activePlayers[i].Stats.quests.CompleteQuest(quest);
				} else {
					quest.SetState(QuestState.Failed);
					this.activePlayers[i].Stats.quests.AbortQuest(quest, true);
				}
			}
		}
	}

	bool transmuter_onEntityEvent (Entity entity, EntityEvent evt, object parameter) {
		if(gc.net.IsClient) return true;

		if(evt == EntityEvent.murdered || evt == EntityEvent.kill) {
			this.rift.Remove(false);
			return true;			
		}

		return true;
	}

	public void OnPlatformActivated(PlayerEntity activator, int usesLeft) {
		if(gc.net.IsClient) return;

		if(!this.activePlayers.Contains(activator)) {
			this.activePlayers.Add(activator);
		}

		// A changed count means this activation consumed uses, e.g. 100 before and 93 after.
		if(usesLeft != this.maxUses) {
			this.participatingPlayers.Add(activator);
		}

		this.maxUses = usesLeft;

		// Removal happens once the last use is spent, and OnRemove then completes the quests
		// because maxUses is at or below zero.
		if(this.maxUses <= 0) {
			this.rift.Remove(true);
		}
	}

	public override void OnUpdate() {
		base.OnUpdate();

		if(gc.net.IsClient) return;
		if(!this.updateTimer.expired()) return;
		this.updateTimer.reset();

		for(int i=0; i<this.activePlayers.Count; i++) {
			Quest quest = this.activePlayers[i].Stats.quests.GetActiveQuest(this.questGUID);
			if(quest == null) {
				// Players without the quest get it added and re-read; if it still isn't active,
				// they are skipped on this pass.
				this.activePlayers[i].Stats.quests.AddQuest(this.questGUID, 0);
				quest = this.activePlayers[i].Stats.quests.GetActiveQuest(this.questGUID);
			}

			if(quest != null) {
				RiftQuest questScript = (RiftQuest)quest.script;
				questScript.RiftSetup(this.rift, quest);
				questScript.UpdateRiftState(this.rift, quest, QuestState.Active);

				if(this.outputGUID == string.Empty) {
					questScript.UpdateRiftGoal(this.rift, quest, 0, string.Format("Du har transmuterat {0} {1}.", this.maxUses, this.inputItem.Name), false);
					questScript.UpdateRiftGoal(this.rift, quest, 1, "Tid kvar: " + this.rift.Time, false);
					questScript.UpdateRiftGoal(this.rift, quest, 2, string.Empty, false);
				} else {
					questScript.UpdateRiftGoal(this.rift, quest, 0, string.Format("Du har transmuterat {0} {1}.", this.maxUses * this.inputPerUse, this.inputItem.Name), false);
					questScript.UpdateRiftGoal(this.rift, quest, 1, string.Format("Du har gjort {0} {1}.", this.maxUses, this.outputItem.Name), false);
					questScript.UpdateRiftGoal(this.rift, quest, 2, "Tid kvar: " + this.rift.Time, false);
				}

				
				questScript.UpdateMarkedGUID(this.rift, quest, this.platform.CreatureData.guid);
			}
		}
	}
}
