/// <summary>
/// A timed quest in which Joey leaves to fetch coffee and comes back with it. When the quest is
/// added, the server looks Joey up in the NPC manager and fails the quest if he is not registered.
/// The server then advances one step per fetchTimer expiry: hide Joey, wait, bring him back, speak,
/// spawn a coffee item near the owner, then complete. The quest fails and Joey rejoins if the owner
/// has no world or leaves world 3. A loaded quest is always failed on the server, and clients only
/// find Joey nearby to play one line.
/// </summary>
[Factory("Quests", "JoeyCoffeeQuest")]
public class JoeyCoffeeQuest : QuestScript
{
    private string coffeeGUID = "_Coffee_R";
    private int currentStep;
    private Timer fetchTimer = new Timer(1.0);
    private NPC joey;
    private Timer clientTimer = new Timer(7);

    public override void OnAdded(Quest quest)
    {
        GoalSetup(quest);
    }

    public override void OnLoaded(Quest quest)
    {
        if (gc.net.IsClient)
        {
            return;
        }

        // A loaded quest is failed and marked for removal rather than resumed, because the quest
        // object keeps joey and currentStep only as fields.
        quest.SetState(QuestState.Failed);
        quest.markToRemove = true;
    }

    public override void OnUpdate(Quest quest)
    {
        if (gc.net.IsClient)
        {
            // The timer is paused after its first expiry, so the client block runs once. It
            // searches up to 50 entities within 80 units and stops at a null slot. joey takes each
            // NPC it sees until one has the guid "Joey".
            if (clientTimer.expired() && !clientTimer.isPaused())
            {
                clientTimer.pause();
                if (joey == null)
                {
                    var entities = new Entity[50];
                    quest.owner.currentWorld.getEntitiesInRange(quest.owner.pos, 80f, null, ref entities);
                    for (var i = 0; i < entities.Length; i++)
                    {
                        if (entities[i] == null)
                        {
                            break;
                        }

                        if (entities[i].entityTypeID != EntityType.NPC)
                        {
                            continue;
                        }

                        joey = (NPC) entities[i];
                        if (joey.data.guid == "Joey")
                            break;
                    }
                }

                if (joey != null)
                {
                    joey.Chat.Speak("Joey_Returging");
                }
            }

            return;
        }

        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed)
        {
            return;
        }

        // On the server, joey is null only when GoalSetup did not find a registered NPC.
        if (quest.owner.currentWorld == null || quest.owner.currentWorld.worldID != 3 || joey == null)
        {
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            Cleanup(quest);
            return;
        }

        if (fetchTimer.expired())
        {
            fetchTimer.reset();
            // With fetchTimer at 1.0, the steps run as follows: step 0 hides Joey, steps 1 to 4
            // wait, step 5 brings him back, step 6 speaks, step 7 spawns the coffee 3 units off
            // the owner in y, and step 8 completes the quest.
            switch (currentStep)
            {
                case 0:
                    joey.ActivateSpecial("Joey_Bathroom", quest.owner);
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                    break;
                case 6:
                    joey.Chat.Speak("Joey_Returging");
                    break;
                case 5:
                    joey.ActivateSpecial("Joey_RejoinParty", quest.owner);
                    break;
                case 7:
                    WorldItem.CreateWorldItem(quest.owner.pos.x, quest.owner.pos.y - 3f, quest.owner.currentWorld,
                        new Item {TangibleGUID = "_Coffee_R", Charges = 1});
                    break;
                default:
                    // Once the quest is Complete, the early return above stops all later updates.
                    quest.SetState(QuestState.Complete);
                    break;
            }

            currentStep++;
        }
    }

    public override void OnAbort(Quest quest)
    {
        Cleanup(quest);
    }

    /// <summary>
    /// Cleanup brings Joey back through the RejoinParty option, so an aborted or failed quest does
    /// not leave him hidden.
    /// </summary>
    private void Cleanup(Quest quest)
    {
        if (joey != null)
        {
            joey.ActivateSpecial("Joey_RejoinParty", quest.owner);
        }
    }

    private void GoalSetup(Quest quest)
    {
        if (gc.net.IsClient)
        {
            return;
        }

        quest.SetGoalInfo(0, "JoeyCoffee_Goal1", false);
        // The server keeps this reference for the whole quest; the world 3 check in OnUpdate fails
        // the quest if it is null.
        joey = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID("Joey");
        if (joey == null)
        {
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }
    }
}
