/*
 * Runs one tutorial step as a numbered goal stored in the quest's customData, advanced only on the
 * server. OnUpdate calls GoalSwitch every tick. GoalSwitch powers or unpowers placeables for the
 * current goal, may move the goal on from the owner's height or research XP, and rewrites the goal
 * list only when the goal changed or a refresh was forced. SetLastGoal stores each change and, on
 * the server, sends it as one byte, which OnReceiveMessage applies. Reaching goal 4 completes the
 * quest.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_11")]
public class QuestTutorial11 : QuestScript {
    /// <summary>
    /// Goal number, saved under "lastGoalCompleted" in customData. The getter starts from 0 and
    /// returns whatever customData.get writes to the out parameter.
    /// </summary>
    public int lastGoalCompleted {
        get { int value = 0; customData.get<int>("lastGoalCompleted", out value); return value; }
        set { customData.set("lastGoalCompleted", value); }}

    /// <summary>
    /// Forces the next GoalSwitch to rewrite the goal list even when the goal is unchanged. It is
    /// consumed only once the owner is in a world not named the tutorial world.
    /// </summary>
    private bool forceGoalUpdate = false;

    public override void OnAdded(Quest quest) {
        // Goal logic runs only when the net is not a client; clients get the goal through
        // OnReceiveMessage.
        if (gc.net.IsClient) return;
        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest) {
        if (gc.net.IsClient) return;
        ReloadRecovery(quest);
        forceGoalUpdate = true;
    }

    public override bool OnCheckMarked(Quest quest, IEventMarker marker) { return false; }

    public override void OnUpdate(Quest quest) {
        // Nothing runs while the owner has no world or stands in a world whose ID is 3 or lower.
        if (quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3) return; // do not go past shard
        if (gc.net.IsClient) return;
        if (!spawnedTargets) SpawnTargets(quest);
        GoalSwitch(quest);
        // Heals below three quarters of max health. For example, with maxHealth 200 any health
        // under 150 applies the effect, and it is applied again on each update that finds it still
        // low.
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
            case QuestGameEvent.UIOpenKnowledges:
                // This event is the only way to reach goal 3, and only from goal 2.
                if (lastGoalCompleted == 2) {
                    SetLastGoal(quest, 3);
                    forceGoalUpdate = true;
                } break;
        }
    }

    void GoalSwitch(Quest quest) {
        int prevLastGoalCompleted = lastGoalCompleted;
        // Setting prev to -1 makes it differ from every goal from 0 to 4, so the goal list below
        // is always rewritten.
        if (forceGoalUpdate && quest.owner.currentWorld != null && quest.owner.currentWorld.name != EGame.TUTORIAL_WORLD_NAME) {
            prevLastGoalCompleted = -1;
            forceGoalUpdate = false;
        }

        switch (lastGoalCompleted) {
            // Goal 0 is raised to 1 on the first pass, which counts as a change and writes the
            // goal list. A height above 90, such as y 91, then moves the goal to 2.
            case 0:
            case 1:
                SetLastGoal(quest, 1);
                quest.PowerPlaceable("QuestSignpost");
                quest.PowerPlaceable("QuestARTale");
                quest.PowerPlaceable("QuestMIReligions");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal1");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal1_2");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal1_3");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal1_4");
                if (quest.owner.pos.y > 90) SetLastGoal(quest, 2);
                break;
            case 2:
                quest.UnPowerPlaceable("QuestSignpost");
                quest.UnPowerPlaceable("QuestARTale");
                quest.UnPowerPlaceable("QuestMIReligions");
                quest.UnPowerPlaceable("<Q>QuestUITutorialTarget_Goal1");
                quest.UnPowerPlaceable("<Q>QuestUITutorialTarget_Goal1_2");
                quest.UnPowerPlaceable("<Q>QuestUITutorialTarget_Goal1_3");
                quest.UnPowerPlaceable("<Q>QuestUITutorialTarget_Goal1_4");
                // Scans category indices 0 to 13, skipping Tutorial, and jumps to goal 4 at the
                // first category with any XP. From goal 2 this skips goal 3, whose entry is still
                // marked done because 4 is at least 3.
                for (int i = 0; i < 14; i++)
                    if (i != (int)KnowledgeCategory.Tutorial && quest.owner.Stats.research.GetXP((KnowledgeCategory)i) > 0) { SetLastGoal(quest, 4); break; }
                break;
            case 3:
                for (int i = 0; i < 14; i++)
                    if (i != (int)KnowledgeCategory.Tutorial && quest.owner.Stats.research.GetXP((KnowledgeCategory)i) > 0) { SetLastGoal(quest, 4); break; }
                break;
            case 4:
                quest.PowerPlaceable("QuestMagnifyingGlass");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal2");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal2_2");
                quest.PowerPlaceable("<Q>QuestUITutorialTarget_Goal2_3");
                break;
        }

        if (prevLastGoalCompleted != lastGoalCompleted) {
            quest.SetGoalInfo(0, "Use Shift-Click to open all new Adventure Logs you acquire during your adventure.", lastGoalCompleted >= 2);
            quest.SetGoalInfo(1, "Left-click on a new toggle to see that category in the Knowledge Log.", lastGoalCompleted >= 2);
            quest.SetGoalInfo(2, "Right-click on a knowledge line to show it as a buff.", lastGoalCompleted >= 3);
            quest.SetGoalInfo(3, "Press <color=#00FFFF>Left-FaceButton<color=white> to open the Knowledge Log.", lastGoalCompleted >= 4);
            quest.SetGoalInfo(4, "Encounter something unknown, and wait for it to be translated.", lastGoalCompleted >= 4);
            switch (lastGoalCompleted) {
                // Completion and the Tutorial XP also run on a forced rewrite while the goal is
                // already 4.
                case 4:
                    quest.PowerPlaceable("QuestUITutorialTarget_Goal3");
                    quest.SetState(QuestState.Complete);
                    quest.owner.Stats.research.AddXP(KnowledgeCategory.Tutorial, 1, true);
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

    void ReloadRecovery(Quest quest) {
        // The owner is moved back to the signpost before goal 2 and to the zoom target from goal 2
        // on.
        string goalTarget = "QuestSignpost";
        if (lastGoalCompleted >= 2) goalTarget = "QuestUIZoomTarget";
        quest.MoveOwnerTo(EGame.TUTORIAL_WORLD_NAME, goalTarget);
    }


    bool spawnedTargets = false;
    string firstCreatureGUID = "Tutorial_Drifter_Mortar";
    Vector2[] firstSpawnLocs = new Vector2[] { new Vector2(315,95), new Vector2(323, 95), new Vector2(330, 95) };

    void SpawnTargets(Quest quest) {
        if (quest.owner.currentWorld == null || quest.owner.currentWorld.name == EGame.TUTORIAL_WORLD_NAME) return;
        Debug.Log("Spawn Targets now");
        // The flag is set before spawning, so the three creatures are attempted once. Any creation
        // that returns null is skipped, while created creatures are kept from auto cleanup.
        spawnedTargets = true;
        {
            Creature c;
            for (int i = 0; i < firstSpawnLocs.Length; i++) {
                c = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(firstCreatureGUID), quest.owner.currentWorld, firstSpawnLocs[i].x, firstSpawnLocs[i].y, false);
                if (c != null) c.allowAutoCleanup = false;
            }
        }
    }

}
