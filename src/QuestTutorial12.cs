/*
 * Runs a longer tutorial step on the server: the player walks west, zooms the UI, reaches a spot
 * near (42,63), activates a portal and then a gateway fault, after which the player is warped to
 * the overworld and the tutorial ends. GoalSwitch powers placeables per goal, advances on
 * position, and runs a one-time action when the goal list is rewritten. OnGameEvent drives the
 * steps that depend on UI or placeable activation. A short timer set on load forces an extra
 * refresh soon after loading. Goal changes reach the other side through SetLastGoal and
 * OnReceiveMessage.
 */
using UnityEngine;
using System.Linq;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_12")]
public class QuestTutorial12 : QuestScript {
    public int lastGoalCompleted {
        get { int value = 0; customData.get<int>("lastGoalCompleted", out value); return value; }
        set { customData.set("lastGoalCompleted", value); }}

    /// <summary>
    /// Goals are stored as plain ints and mostly compared by threshold, so the numeric order
    /// matters.
    /// </summary>
    enum Goals {
        None = 0,
        Walk_West = 1,
        Click_PowerConsole = 2,
        Use_Harvest = 3,
        Use_Gateway = 4,
        Use_HarvestLore = 5,
        Use_ReturnToPod = 6
    }

    bool forceGoalUpdate = false;

    public override void OnAdded(Quest quest) {
        if (gc.net.IsClient) return;
        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest) {
        if (gc.net.IsClient) return;
        ReloadRecovery(quest);
        forceGoalUpdate = true;
        // Replaces the 100000 the timer is built with by 5, so GoalSwitch soon takes its expiry
        // branch once after a load.
        reloadTimer.set(5);
    }

    public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
        switch ((Goals)lastGoalCompleted) {
            // At goal 4 the portal is marked, and at goal 5 the gateway fault is marked.
            case Goals.Use_Gateway: if (quest.CheckPlaceable(marker, "<Q>QuestEndarkPortal")) return true; break;
            case Goals.Use_HarvestLore: if (quest.CheckPlaceable(marker, "QuestGatewayFault")) return true; break;
        }
        return false;
    }

	Timer reloadTimer = new Timer(100000);
    public override void OnUpdate(Quest quest) {
        // The world gate applies only before goal 6. Once the tutorial is left, updates keep
        // running in any world.
        if (lastGoalCompleted < (int)Goals.Use_ReturnToPod && (quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3)) return; // do not go past shard
        if (gc.net.IsClient) return;
        if (!spawnedTargets) SpawnTargets(quest);
        GoalSwitch(quest);
        if (quest.owner.health < quest.owner.maxHealth * 0.75f) {
            quest.owner.ApplyEffect("ActionEffects/ActionEffect_RemoteHeal_Tutorial", quest.owner);
        }
    }

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count) {
		BannerTextUIAPI.AddWarningBannerText("Nothing found? Try crafting a necklace after this quest.");
		return false;
	}

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) {
        switch (evt) {
            case QuestGameEvent.UIZoomChanged:
                // Goal 3 is reached only by a zoom change at goal 2. Help goes through playerLink
                // on the server and through StatsUIAPI otherwise.
                if (lastGoalCompleted == 2) {
                    SetLastGoal(quest, 3);
                    forceGoalUpdate = true;
                    if (gc.net.IsServer)
                        quest.owner.playerLink.SendTutorialHelp(0, 0, "<Q>QuestZoomTarget");
                    else  StatsUIAPI.SendTutorialHelp(0, 0, "<Q>QuestZoomTarget");
                } break;
           case QuestGameEvent.ActivatedPlaceable:
			 	// Activating the portal at any goal below 5 jumps straight to 5. Activating the
			 	// fault below 6 jumps to 6.
			 	if (lastGoalCompleted < (int)Goals.Use_HarvestLore && quest.CheckPlaceable(parameter, "<Q>QuestEndarkPortal")) {
					SetLastGoal(quest, 5);
					forceGoalUpdate = true;
				}
			 	if (lastGoalCompleted < (int)Goals.Use_ReturnToPod && quest.CheckPlaceable(parameter, "QuestGatewayFault")) {
					SetLastGoal(quest, 6);
					forceGoalUpdate = true;
					// The owner is warped to the middle of the master pod's placeable in the
					// overworld.
					EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, quest.owner, EGame.i.getOverworld(), false, true);
				}
				break;
        }
    }

    void GoalSwitch(Quest quest) {
        int prevLastGoalCompleted = lastGoalCompleted;
        // Unlike the other steps, the force flag here is consumed in any world.
        if (forceGoalUpdate) {
            prevLastGoalCompleted = -1;
            forceGoalUpdate = false;
        }
        // On expiry the list is refreshed and the timer pushed back to 100000. RemoteHaul is
        // unpowered for goals 3 to 5, but cases 3 and 4 below power it again in the same pass, so
        // it stays off only at goal 5.
        if (reloadTimer.expired()) {
            prevLastGoalCompleted = -1;
            reloadTimer.set(100000);
            if (lastGoalCompleted >= (int)Goals.Use_Harvest && lastGoalCompleted < (int)Goals.Use_ReturnToPod) quest.UnPowerPlaceable("<Q>QuestRemoteHaul");
        }

        switch (lastGoalCompleted) {
            case 0:
            case 1:
                SetLastGoal(quest, 1);
					quest.PowerPlaceable("<Q>QuestFirstObjective");
					quest.PowerPlaceable("<Q>QuestGateway");
					quest.PowerPlaceable("<Q>QuestEndarkPortal");
					quest.PowerPlaceable("QuestUITutorialTarget_Goal3");
                // An x below 225, for example 200, moves the goal to 2.
                if (quest.owner.pos.x < 225) SetLastGoal(quest, 2);
                break;
            case 2:
					quest.UnPowerPlaceable("<Q>QuestFirstObjective");
					quest.UnPowerPlaceable("<Q>QuestGateway");
					quest.UnPowerPlaceable("<Q>QuestEndarkPortal");
					quest.UnPowerPlaceable("QuestUITutorialTarget_Goal3");
                break;
            case 3:
					quest.PowerPlaceable("<Q>QuestForge");
					quest.PowerPlaceable("<Q>QuestHarvest");
					quest.PowerPlaceable("<Q>QuestWorkshop");
					quest.PowerPlaceable("<Q>QuestBasicTransmooter1");
					quest.PowerPlaceable("<Q>QuestBasicDischargedPortal");
					quest.PowerPlaceable("<Q>QuestBasicEnergySphere1");
					quest.PowerPlaceable("<Q>QuestBasicHarvester1");
					quest.PowerPlaceable("<Q>QuestBasicBank");
					quest.PowerPlaceable("<Q>QuestBasicTransmooter2");
					quest.PowerPlaceable("<Q>QuestBasicForge1");
					quest.PowerPlaceable("<Q>QuestBasicWorkshop");
					quest.PowerPlaceable("<Q>QuestRemoteHaul");
                // Being within 20 units of (42,63) moves the goal to 4. For example, (55,63) is 13
                // away and qualifies.
                if (Vector2.Distance(quest.owner.pos, new Vector2(42,63)) < 20) SetLastGoal(quest, 4);
                break;
            case 4:
                quest.PowerPlaceable("<Q>QuestBasicTransmooter2");
                quest.PowerPlaceable("<Q>QuestBasicForge1");
                quest.PowerPlaceable("<Q>QuestBasicWorkshop");
                quest.PowerPlaceable("<Q>QuestRemoteHaul");
                break;
        }

        if (prevLastGoalCompleted != lastGoalCompleted) {
            quest.SetGoalInfo(0, "Head West through the Gateway to the Overworld.", lastGoalCompleted >= (int)Goals.Click_PowerConsole);
            // Entries 1 to 5 are written only once the goal reaches 2; before that only entry 0 is
            // shown.
            if (lastGoalCompleted >= (int)Goals.Click_PowerConsole) {
                quest.SetGoalInfo(1, "Shift-Click the Fabrication Transmooter to open Fabrication.", lastGoalCompleted >= (int)Goals.Use_Harvest);
                quest.SetGoalInfo(2, "Shift-Click the Smelter to open Smelter.", lastGoalCompleted >= (int)Goals.Use_Harvest);
                quest.SetGoalInfo(3, "Use Remote Haul to transport items to and from the Maw Host Core.", lastGoalCompleted >= (int)Goals.Use_Gateway);
                quest.SetGoalInfo(4, "Use <color=#00FFFF>Greater Ore Transmutation<color=white> skill to purify <Q>QuestGoldOre<e> into <Q>QuestGoldBar<e>", lastGoalCompleted >= (int)Goals.Use_HarvestLore);
                quest.SetGoalInfo(5, "Defeat Waves of Darkness (<Q>QuestJellyfish<e>) and harvest fallen Knowledge.", lastGoalCompleted >= (int)Goals.Use_ReturnToPod);
            }
            // These actions run whenever the list is rewritten, including forced rewrites. At goal
            // 6 this means ExitTutorial runs again after a load.
            switch (lastGoalCompleted) {
                case 1:
                    if (gc.net.IsServer) quest.owner.playerLink.SendTutorialHelp(300, 0, "<Q>QuestTranslateKnowledgeVideo");
                    else StatsUIAPI.SendTutorialHelp(300, 0, "<Q>QuestTranslateKnowledgeVideo");
                    break;
                case 2:
                    quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHostCore"), 0);
                    break;
                case 4:
                    if (gc.net.IsServer) quest.owner.playerLink.SendTutorialHelp(0, 0, "<Q>QuestZoomTarget");
                    else StatsUIAPI.SendTutorialHelp(0, 0, "<Q>QuestZoomTarget");
                    break;
                case 5:
                    quest.PowerPlaceable("<Q>QuestReconnect");
                    break;
                case 6:
                    ExitTutorial(quest);
                    break;
            }
        }
    }

    /// <summary>
    /// Only the server sends the message. The goal is cast to a byte, so values must stay within 0
    /// to 255.
    /// </summary>
    void SetLastGoal(Quest quest, int newState) {
        lastGoalCompleted = newState;
        if (gc.net.IsServer) {
            NetOutgoingMessage message = gc.net.CreateMessage(0);
            message.Write((byte)newState);
            quest.SendMessage(message, true);
        }
    }

    public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg) {
        lastGoalCompleted = msg.ReadByte();
    }

    /// <summary>
    /// The checks run in order and the last match wins. For example, goal 4 picks RemoteHaul, while
    /// goal 6 returns without moving the owner.
    /// </summary>
    void ReloadRecovery(Quest quest) {
        string goalTarget = "<Q>QuestMechanized";
        if (lastGoalCompleted >= (int)Goals.Click_PowerConsole) goalTarget = "<Q>QuestPowerConsole";
        if (lastGoalCompleted >= (int)Goals.Use_Gateway) goalTarget = "<Q>QuestRemoteHaul";
        if (lastGoalCompleted >= (int)Goals.Use_HarvestLore) goalTarget = "<Q>QuestEndarkPortal";
        if (lastGoalCompleted >= (int)Goals.Use_ReturnToPod) return; // left tutorial do not recover
        quest.MoveOwnerTo(EGame.TUTORIAL_WORLD_NAME, goalTarget);
    }
    

    bool spawnedTargets = false;
    string secondCreatureGUID = "Tutorial_Sneacher_Mortar_Tutorial";
    Vector2[] secondSpawnLocs = new Vector2[] { new Vector2(247f,97), new Vector2(256f,97), new Vector2(245f,97) };

    string thirdCreatureGUID = "Tutorial_Drifter_Mortar";
    Vector2[] thirdSpawnLocs = new Vector2[] { new Vector2(116f, 99f), new Vector2(130f, 99f), new Vector2(143, 99f)};

    string fourthCreatureGUID = "Tutorial_Sneacher_Mortar_Tutorial";
    Vector2[] fourthSpawnLocs = new Vector2[] { new Vector2(54f, 69f), new Vector2(62f, 69f), new Vector2(70f, 85f)};

    /// <summary>
    /// Which groups spawn depends on the goal. Below goal 3 all nine creatures spawn; at goal 3
    /// only the fourth and third groups spawn, six creatures; from goal 4 nothing spawns, though
    /// the flag is still set.
    /// </summary>
    void SpawnTargets(Quest quest) {
        if (quest.owner.currentWorld == null || quest.owner.currentWorld.name == EGame.TUTORIAL_WORLD_NAME) return;
        spawnedTargets = true;
        if (lastGoalCompleted >= (int)Goals.Use_Gateway) return;

        {
            Creature c;
            for (int i = 0; i < fourthSpawnLocs.Length; i++) {
                c = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(fourthCreatureGUID), quest.owner.currentWorld, fourthSpawnLocs[i].x, fourthSpawnLocs[i].y, false);
                if (c != null) c.allowAutoCleanup = false;
            }
        }

        {
            Creature c;
            for (int i = 0; i < thirdSpawnLocs.Length; i++) {
                c = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(thirdCreatureGUID), quest.owner.currentWorld, thirdSpawnLocs[i].x, thirdSpawnLocs[i].y, false);
                if (c != null) c.allowAutoCleanup = false;
            }
        }

        if (lastGoalCompleted >= (int)Goals.Use_Harvest) return;
        {
            Creature c;
            for (int i = 0; i < secondSpawnLocs.Length; i++) {
                c = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(secondCreatureGUID), quest.owner.currentWorld, secondSpawnLocs[i].x, secondSpawnLocs[i].y, false);
                if (c != null) c.allowAutoCleanup = false;
            }
        }
    }

    /// <summary>
    /// Grants the Tutorial XP and unlocks the overworld lore pages before marking the quest
    /// complete.
    /// </summary>
    void ExitTutorial(Quest quest) {
        quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial, 1, true);
		string[] loreUnlock = new string[] {};
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHostCore"), 0);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_Gateway"), 0);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHost"), 0);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHost"), 1);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHost"), 2);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHost"), 3);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHost"), 4);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_MawHost"), 5);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_OverworldTweak"), 0);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_OverworldTweak"), 1);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_OverworldTweak"), 2);
		quest.owner.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("Lore_FP_OverworldTweak"), 3);
		foreach (string lore in loreUnlock)
			quest.owner.Container.AddReward(new Item() {TangibleGUID = lore, Charges = 1});
        quest.SetState(QuestState.Complete);
    }

}
