using Lidgren.Network;


[FactoryAttribute("Quests", "CubbsUpgradeQuest")]
/// <summary>
/// ACK! Another unscrupulous countsman approaches you asking for your help!
/// For this time however, he merely wants you to continue to improve the impressive
/// equipment you found for him. Once you retrieve another item, call it a finder's 
/// fee in return for your services.
/// </summary>
public class CubbsUpgradeQuest : QuestScript {
    /// <summary>
    /// -1 marks "no baseline yet"; the first server update records the upgrade total the quest
    /// started with.
    /// </summary>
    int startingUpgradeTotal = -1;
    Timer updateTimer = new Timer(5);
    string goalString = "Find better gear";

    public override void OnUpdate(Quest quest) {
        // Only the server measures progress and completes the quest.
        if (gc.net.IsClient)
            return;

        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed)
            return;


        if (startingUpgradeTotal == -1) {
            startingUpgradeTotal = quest.owner.Stats.upgradeSet.TotalAquired();
            quest.SetGoalInfo(0, goalString, false);
        }

        if (updateTimer.expired()) {
            // Any upgrade gained after the baseline completes it, e.g. baseline 4 and total 5.
            if (quest.owner.Stats.upgradeSet.TotalAquired() > startingUpgradeTotal) {
                quest.SetGoalInfo(0, goalString, true);
                quest.SetState(QuestState.Complete);
            }
        }

    }

}
