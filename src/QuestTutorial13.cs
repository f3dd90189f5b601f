/*
 * Runs a short two-goal step on the server: the goal is set to 1 on the first pass, opening the
 * builboard moves it to 2, and the next GoalSwitch completes the quest. Goal changes are sent as
 * one byte by SetLastGoal and applied by OnReceiveMessage.
 */
using UnityEngine;
using Lidgren.Network;

[Factory("Quests", "TutorialQuest_13")]
public class QuestTutorial13 : QuestScript {
    public int lastGoalCompleted {
        get { int value = 0; customData.get<int>("lastGoalCompleted", out value); return value; }
        set { customData.set("lastGoalCompleted", value); }}

    private bool forceGoalUpdate = false;

    public override void OnAdded(Quest quest) {
        if (gc.net.IsClient) return;
        GoalSwitch(quest);
    }

    public override void OnLoaded(Quest quest) {
        if (gc.net.IsClient) return;
        // Forces the next update to rewrite the goal list. Here this happens in any world, since
        // there is no world check.
        forceGoalUpdate = true;
    }

    public override void OnUpdate(Quest quest) {
        if (gc.net.IsClient) return;
        GoalSwitch(quest);
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter) {
        switch (evt) {
            case QuestGameEvent.UIOpenBuilboard:
                // The builboard event counts only at goal 1.
                if (lastGoalCompleted == 1) {
                    SetLastGoal(quest, 2);
                    forceGoalUpdate = true;
                } break;
        }
    }

    void GoalSwitch(Quest quest) {
        int prevLastGoalCompleted = lastGoalCompleted;
        if (forceGoalUpdate) {
            prevLastGoalCompleted = -1;
            forceGoalUpdate = false;
        }
        switch (lastGoalCompleted) {
            case 0:
            case 1:
                SetLastGoal(quest, 1);
                break;
            case 2:
                // Completion is set on every pass spent at goal 2.
                quest.SetState(QuestState.Complete);
                break;
        }

        if (prevLastGoalCompleted != lastGoalCompleted) {
            // Both entries share the threshold 2, so they are ticked together.
            quest.SetGoalInfo(0, "Open the builboard.", lastGoalCompleted >= 2);
            quest.SetGoalInfo(1, "Use a pre-made Tutorial Box as a piece.", lastGoalCompleted >= 2);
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

}
