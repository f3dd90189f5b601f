/*
 * A timed riding quest in which the server spawns a vehicle above the NPC with GUID "Dennis", puts
 * that NPC into combat, and waits for rideTimer. The quest fails if the owner leaves the
 * Overworld, the NPC or vehicle is missing, the vehicle's health reaches 0, or the owner or
 * vehicle is killed. A kill is flagged through onEntityKilled and acted on in the next OnUpdate.
 * Cleanup returns the NPC to "NotInCombat", kills the vehicle and detaches the handlers. A quest
 * restored from a save is failed at once.
 */
using UnityEngine;

[Factory("Quests", "DennisRideQuest")]
public class DennisRideQuest : QuestScript
{
    string vehicleId = "FrogVehicle";
    NPC dennis;
    Vehicle frogVehicle;
    /// <summary>
    /// 360 * 5 = 1800, in the same units as the other Timer durations.
    /// </summary>
    Timer rideTimer = new Timer(360 * 5);
    bool forceEnd;

    public override void OnAdded(Quest quest)
    {
        GoalSetup(quest);
    }

    /// <summary>
    /// GoalSetup does not run on load, so dennis and frogVehicle would be null. The server fails
    /// and removes the quest instead.
    /// </summary>
    public override void OnLoaded(Quest quest)
    {
        if (gc.net.IsClient)
            return;
        quest.SetState(QuestState.Failed);
        quest.markToRemove = true;
    }

    public override void OnUpdate(Quest quest)
    {
        if (gc.net.IsClient)
            return;
        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed)
            return;

        // forceEnd is set asynchronously by onEntityKilled and only acted on here.
        if (forceEnd || quest.owner.currentWorld == null || quest.owner.currentWorld.name != "Overworld" || dennis == null|| frogVehicle == null || frogVehicle.health == 0)
        {
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            Cleanup(quest);
        }

        if (rideTimer.expired())
        {
            quest.SetState(QuestState.Complete);
            quest.markToRemove = true;
            Cleanup(quest);
        }
    }

    public override void OnAbort(Quest quest)
    {
        Cleanup(quest);
    }

    private void Cleanup(Quest quest)
    {
        if (dennis != null)
            dennis.ActivateSpecial("NotInCombat", quest.owner);

        if (frogVehicle != null)
        {
            frogVehicle.kill();
            frogVehicle.onEntityEvent -= onEntityKilled;
        }

        // Both the owner and the vehicle were subscribed in GoalSetup, so both must be detached.
        quest.owner.onEntityEvent -= onEntityKilled;
    }

    private void GoalSetup(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        // Each lookup below fails and removes the quest if it comes back null, so no partial setup
        // is left with handlers attached.
        quest.SetGoalInfo(0, "[Nanashi]:Time surviving on top Dennis", false);

        dennis = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID("Dennis");
        if (dennis == null)
        {
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        var vd = EGame.i.getDatabase().getTangible<VehicleData>(vehicleId);
        if (vd == null)
        {
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        // The vehicle appears 3 units above the NPC, because negative y is upward.
        frogVehicle = EGame.i.getVehicleFactory().Create(vd, quest.owner.currentWorld, dennis.pos.x, dennis.pos.y - 3);
        if (frogVehicle == null)
        {
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }


        frogVehicle.onEntityEvent += onEntityKilled;
        quest.owner.onEntityEvent += onEntityKilled;


        dennis.ActivateSpecial("InCombat", quest.owner);
    }

    /// <summary>
    /// The same handler serves the quest owner and the vehicle. A kill or murder of either one ends
    /// the ride.
    /// </summary>
    bool onEntityKilled(Entity entity, EntityEvent evt, object parameter)
    {
        if (gc.net.IsClient)
            return true;

        if (evt == EntityEvent.kill || evt == EntityEvent.murdered)
        {
            forceEnd = true;
        }

        return true;
    }

}
