/*
 * Runs the first walking step of the tutorial on the server. Each update checks the owner's
 * position against fixed thresholds to move through goals 1 to 5, swapping which floor placeable
 * is powered at each stage. Goal 5 completes the quest and powers the gateway floor. Goal changes
 * are sent as one byte by SetLastGoal and applied by OnReceiveMessage.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_2")]
public class QuestTutorial2 : QuestScript {
    public int lastGoalCompleted {
        get { int value = 0; customData.get<int>("lastGoalCompleted", out value); return value; }
        set { customData.set("lastGoalCompleted", value); }}

    enum Goals {
        Walk_Dash_Shield_MouseHelp = 0,
        Click_HostCore = 1,
        Walk_Walls = 2,
        Walk_Kinetic_Energy = 3,
        Walk_Gateway = 4,
        Complete = 5
    }

    private bool forceGoalUpdate = false;

    public override void OnAdded(Quest quest) {
        if (gc.net.IsClient) return;
        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest) {
        if (gc.net.IsClient) return;
        ReloadRecovery(quest);
        forceGoalUpdate = true;
        // Unlike the other steps, GoalSwitch runs right away on load instead of waiting for the
        // next update.
        GoalSwitch(quest);
    }

    /// <summary>
    /// Picks the placeable to mark for the current goal; goals 0 and 1, and 4 and 5, share a
    /// target.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker) {
        switch (lastGoalCompleted) {
            case 0:
            case 1:
                if (quest.CheckPlaceable(marker, "<Q>QuestUptoGoal1")) return true;
                break;
            case 2:
                if (quest.CheckPlaceable(marker, "<Q>QuestGoal2CheckMarkTarget")) return true;
                break;
            case 3:
                if (quest.CheckPlaceable(marker, "<Q>QuestGoal3CheckLight")) return true;
                break;
            case 4:
            case 5:
                if (quest.CheckPlaceable(marker, "<Q>QuestGoal4CheckMarkTarget")) return true;
                break;
        }
        return false;
    }

    public override void OnUpdate(Quest quest) {
        if (quest.owner.currentWorld == null || quest.owner.currentWorld.worldID <= 3) return; // do not go past shard
        if (gc.net.IsClient) return;
        GoalSwitch(quest);
    }

	public override bool OnValidateCraft(Quest quest, SchematicData data, int count) {
		BannerTextUIAPI.AddWarningBannerText("Nothing found? Try crafting a necklace after this quest.");
		return false;
	}

    void GoalSwitch(Quest quest) {
        int prevLastGoalCompleted = lastGoalCompleted;
        // The forced refresh is consumed only outside the tutorial world.
        if (forceGoalUpdate && quest.owner.currentWorld != null && quest.owner.currentWorld.name != EGame.TUTORIAL_WORLD_NAME) {
            prevLastGoalCompleted = -1;
            forceGoalUpdate = false;
        }

        switch ((Goals)lastGoalCompleted) {
            case Goals.Walk_Dash_Shield_MouseHelp:
            case Goals.Click_HostCore:
                SetLastGoal(quest, 1);
                // The three placeable calls below run on every pass at goals 0 and 1, not only
                // when x passes 79.
                if (quest.owner.pos.x > 79) SetLastGoal(quest, 2);
                    quest.UnPowerPlaceable("QuestCB_Floor_Broken");
                    quest.UnPowerPlaceable("QuestCB_Floor");
                    quest.PowerPlaceable("QuestCB_Floor_Strange");
                break;
            case Goals.Walk_Walls:
                // Standing at x 95 moves the goal from 2 to 3 on one pass and from 3 to 4 on the
                // next, because x above 91 satisfies both checks.
                if (quest.owner.pos.y < 17 || quest.owner.pos.x > 91) SetLastGoal(quest, 3);
				quest.UnPowerPlaceable("QuestCB_Floor_Strange");
                quest.PowerPlaceable("QuestCB_Floor_Dirty");
                break;
            case Goals.Walk_Kinetic_Energy:
                if (quest.owner.pos.x > 91) SetLastGoal(quest, 4);
                quest.UnPowerPlaceable("QuestCB_Floor_Dirty");
                quest.PowerPlaceable("QuestCB_Floor_Strobe");
                break;
            case Goals.Walk_Gateway:
                if (quest.owner.pos.y > 20) SetLastGoal(quest, 5);
                quest.UnPowerPlaceable("QuestCB_Floor_Strobe");
                quest.PowerPlaceable("QuestCB_Floor_Strange_Gate");
                break;
        }

        // Entries are ticked by threshold: 0 at goal 2, 1 at goal 3, and 2 at goal 5.
        if (prevLastGoalCompleted != lastGoalCompleted) {
            quest.SetGoalInfo(0, "Walk on $$<Q>QuestCB_Floor_BskyBrokenCMD$$.", lastGoalCompleted >= 2);
            quest.SetGoalInfo(1, "Walk on the Host Core.", lastGoalCompleted >= 3);
            quest.SetGoalInfo(2, "Walk on the Gateway.", lastGoalCompleted >= 5);
            // Goals 3 and 4 have no action here. Goal 5 has no branch in the switch above, so it
            // is handled only here.
            switch ((Goals)lastGoalCompleted) {
                case Goals.Walk_Dash_Shield_MouseHelp:
                case Goals.Click_HostCore:
                    quest.PowerPlaceable("QuestCB_Floor_Broken_Goal4Target");
                    break;
                case Goals.Walk_Walls:
                    quest.UnPowerPlaceable("QuestCB_Floor_Broken_Goal4Target");
                    break;
                case Goals.Complete:
                    quest.UnPowerPlaceable("QuestCB_Floor_Broken_Goal4Target");
                    quest.PowerPlaceable("QuestCB_Floor_Gateway");
                    quest.SetState(QuestState.Complete);
                    break;
            }
        }
    }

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
        // Reload always returns the owner to the first floor target, whatever the goal.
        string goalTarget = "QuestCB_Floor_BskyBroken";
        quest.MoveOwnerTo(EGame.TUTORIAL_WORLD_NAME, goalTarget);
    }

}
