/*
 * Runs a target-shooting tutorial step as a server-side phase machine (0 to 6) kept in customData
 * under "CompletedPhase". SpawnTargets places three static, three ground and three flying
 * creatures. Each kill is counted per kind, and a full set of three raises the phase to 2, 4 or 6.
 * OnUpdate moves from 2 to 3 and from 4 to 5 once the owner climbs above set heights. UpdatePhase
 * broadcasts each value as one byte that OnReceiveMessage applies on clients, and SetDoorsForState
 * and SetGoalsForState redraw power and goal text; phase 6 completes the quest.
 */
using System;
using System.IO;
using UnityEngine;
using Lidgren.Network;

/// <summary>
/// Coordinates the fifth Tutorial objective:
/// 1. Kill 3 Targets covering 3 areas, Notify the quest which kill which target.
/// </summary>

[FactoryAttribute("Quests", "TutProg1Part5Quest")]
public class TutProg1Part5Quest : QuestScript
{
    /// <summary>
    /// Entities whose entityTypeID equals this constant are cast to Creature in OnCheckMarked and
    /// SpawnTargets.
    /// </summary>
    const int CreatureEntityType = 5;

    /// <summary>
    /// Kill counters are plain fields, not customData, so they start at 0 after a load; each counts
    /// kills of its kind in any phase.
    /// </summary>
    int staticKilled = 0;
    int groundKilled = 0;
    int flyingKilled = 0;
    /// <summary>
    /// Set to 3 on load; each refresh in OnUpdate uses one to respawn targets, and SpawnTargets
    /// clears it as soon as it finds any target already present.
    /// </summary>
    int reloadChecks = 0;

	string staticCreatureGUID = "ffffe652-0af1-4ac8-9782-4a57f03eb5c1";
    /// <summary>
    /// The length of each spawn list (3) is both how many targets are spawned and how many kills
    /// that kind needs.
    /// </summary>
    Vector2[] staticSpawnLocs = new Vector2[]{new Vector2(249, 16),//bottom left
                                              new Vector2(278, 21),//bottom right
                                              new Vector2(265, 32)};//top middle
	string groundCreatureGUID = "ffff7b30-d8b6-4307-ad9e-17e179874022";
	Vector2[] groundSpawnLocs = new Vector2[]{new Vector2(281, 51),//top right
                                              new Vector2(267, 51),//top middle
                                              new Vector2(254, 51)};//left middle
    string flyingCreatureGUID = "ffffee8e-3b12-4129-8a18-21809cf17a81";
    Vector2[] flyingSpawnLocs = new Vector2[]{new Vector2(247, 71),//top left
                                              new Vector2(262, 66),//Bottom middle
                                              new Vector2(277, 70)};//top right
    Timer stateTimer = new Timer(3);

    int CompletedPhase
    {
        get
        {
            int p = 0;
            customData.get("CompletedPhase", out p);
            return p;
        }
        set { customData.set("CompletedPhase", value); }
    }

    /// <summary>
    /// Called when the quest is newly added, and still has its default settings.
    /// </summary>
    public override void OnAdded(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        // Only the server sets up doors and goals; clients get the phase through OnReceiveMessage.
        SetDoorsForState(quest);
        SetGoalsForState(quest);
    }

    /// <summary>
    /// Called after the quest is loaded after having settings from the database and save system.
    /// </summary>
    public override void OnLoaded(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        // Moves the owner to the area matching the restored phase before doors and goals are
        // redrawn.
        ReloadRecovery(quest);

        SetDoorsForState(quest);
        SetGoalsForState(quest);

        reloadChecks = 3;
    }

    public override void OnUpdate(Quest quest)
    {
        base.OnUpdate(quest);
        if (gc.net.IsClient)
            return;

        // Taken before the switch so a change in this update forces the refresh below.
        int oldPhase = CompletedPhase;

        switch (CompletedPhase)
        {
            case 0:
                SpawnTargets(quest);
                UpdatePhase(quest, 1);
                break;
            // Even phases advance by height: y above 48 moves 2 to 3 and y above 80 moves 4 to 5;
            // odd phases advance only through kills.
            case 2:
                if (quest.owner.pos.y > 48)
                    UpdatePhase(quest, 3);
                break;
            case 4:
                if (quest.owner.pos.y > 80)
                    UpdatePhase(quest, 5);
                break;
        }

        if (CompletedPhase == 0 || oldPhase != CompletedPhase || stateTimer.expired())
        {
            // Resending the unchanged phase lets a client that missed a message catch up within
            // one timer period.
            UpdatePhase(quest, CompletedPhase);
            SetDoorsForState(quest);
            SetGoalsForState(quest);
            stateTimer.reset();

            if (reloadChecks > 0)
            {
                reloadChecks -= 1;
                // Respawning stops once every flying target is down (phase 6).
                if (CompletedPhase < 6)
                    SpawnTargets(quest);
            }
            // Completes the quest on refresh as well as in the kill handler.
            if (CompletedPhase >= 6)
            {
                quest.SetState(QuestState.Complete);
            }
        }
    }

    /// <summary>
    /// Return true to accept marker as valid completion of quest. Called on the server.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker)
    {
        // Accepts only a creature of the kind the current odd phase asks for; accepting one also
        // powers the lifts and doors that lead on.
        EoSEntity entity = marker as EoSEntity;
        if (entity == null) return false;
        if (entity.entityTypeID != CreatureEntityType)
        {
            return false;
        }

        Creature creature = (Creature)entity;
        switch (CompletedPhase)
        {
            case 1:
                if (creature.data.guid == staticCreatureGUID)
                {
                    quest.PowerPlaceable("WorldLift1_Entry1");
                    quest.PowerPlaceable("WorldLift1_Entry2");
                    quest.PowerPlaceable("WorldLift1_Entry3");
                    quest.PowerPlaceable("WorldLift1_Entry4");
                    quest.PowerPlaceable("PowerDoor1Dkill");
                    return true;
                }
                break;
            case 3:
                if (creature.data.guid == groundCreatureGUID)
                {
                    quest.PowerPlaceable("PowerDoor1Dkill2");
                    return true;
                }
                break;
            case 5:
                if (creature.data.guid == flyingCreatureGUID)
                {
                    quest.PowerPlaceable("PowerDoor1Dkill3");
                    quest.PowerPlaceable("WorldLift1_Exit1");
                    quest.PowerPlaceable("WorldLift1_Exit2");
                    return true;
                }
                break;
        }

        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, System.Object parameter)
    {
        switch (evt)
        {
            case QuestGameEvent.KilledEntity:
                {
                    Creature creature = parameter as Creature;
                    if (creature == null) break;

                    // Example: the third static kill makes staticKilled 3, which reaches
                    // staticSpawnLocs.Length and sets phase 2.
                    if (creature.data.guid == staticCreatureGUID)
                    {
                        staticKilled += 1;
                        if (staticKilled >= staticSpawnLocs.Length)
                        {
                            UpdatePhase(quest, 2);
                        }
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                    if (creature.data.guid == groundCreatureGUID)
                    {
                        groundKilled += 1;
                        if (groundKilled >= groundSpawnLocs.Length)
                        {
                            UpdatePhase(quest, 4);
                        }
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                    if (creature.data.guid == flyingCreatureGUID)
                    {
                        flyingKilled += 1;
                        if (flyingKilled >= flyingSpawnLocs.Length)
                        {
                            UpdatePhase(quest, 6);
                            quest.SetState(QuestState.Complete);
                        }
                        SetDoorsForState(quest);
                        SetGoalsForState(quest);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Powers only and never unpowers, so doors for phases already passed stay powered on every
    /// refresh.
    /// </summary>
    void SetDoorsForState(Quest quest)
    {
        if (CompletedPhase >= 2)
            quest.PowerPlaceable("PowerDoor1Dkill");
        if (CompletedPhase >= 4)
        {
            quest.PowerPlaceable("WorldER1_Entry1");
            quest.PowerPlaceable("PowerDoor1Dkill2");
        }
    }

    /// <summary>
    /// Phases 1, 3 and 5 show the running kill count, such as "Target Eliminated 2/3".
    /// </summary>
    void SetGoalsForState(Quest quest)
    {
        switch (CompletedPhase)
        {
            case 0:
                quest.SetGoalInfo(0, "Return to the Landing Platform", false);
                quest.SetGoalInfo(1, "", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 1:
                quest.SetGoalInfo(0, "Target Eliminated " + staticKilled + "/" + staticSpawnLocs.Length, false);
                quest.SetGoalInfo(1, "Continue logging targets", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 2:
                quest.SetGoalInfo(0, "Target Eliminated " + staticKilled + "/" + staticSpawnLocs.Length, true);
                quest.SetGoalInfo(1, "Continue logging targets", false);
                quest.SetGoalInfo(2, "Look for media dispenser", false);
                break;
            case 3:
                quest.SetGoalInfo(0, "Ground Based Target Eliminated " + groundKilled + "/" + groundSpawnLocs.Length, false);
                quest.SetGoalInfo(1, "", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 4:
                quest.SetGoalInfo(0, "Ground Based Target Eliminated " + groundKilled + "/" + groundSpawnLocs.Length, true);
                quest.SetGoalInfo(1, "Teleport to the right to the fourth area", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 5:
                quest.SetGoalInfo(0, "Flying Target Eliminated " + flyingKilled + "/" + flyingSpawnLocs.Length, false);
                quest.SetGoalInfo(1, "Keep chasing targets", false);
                quest.SetGoalInfo(2, "", false);
                break;
            case 6:
                quest.SetGoalInfo(0, "Flying Target Eliminated " + flyingKilled + "/" + flyingSpawnLocs.Length, true);
                quest.SetGoalInfo(1, "Head to Landing Platform and check MTC", false);
                quest.SetGoalInfo(2, "", false);
                break;
        }
    }

    /// <summary>
    /// Roughly determines if creatures are already spawned, and spawns any that aren't.
    /// </summary>
    void SpawnTargets(Quest quest)
    {
        Creature creature;

        // getEntitiesInRange fills at most these 16 slots, so at most 16 nearby entities are
        // counted.
        Entity[] entities = new Entity[16];

        int staticFound = 0;
        int groundFound = 0;
        int flyingFound = 0;
        // Searches within 200 of (267, 51), a point inside the area spanned by the spawn points.
        quest.owner.EOSWorld.getEntitiesInRange(new Vector2(267, 51), 200f, null, ref entities);
        for (int i = 0; i < entities.Length; i++)
        {
            if (entities[i] == null) continue;
            if (entities[i].entityTypeID == CreatureEntityType)
            {
                creature = (Creature)entities[i];
                if (creature.data.guid == staticCreatureGUID)
                {
                    staticFound += 1;
                }
                if (creature.data.guid == groundCreatureGUID)
                {
                    groundFound += 1;
                }
                if (creature.data.guid == flyingCreatureGUID)
                {
                    flyingFound += 1;
                }
            }
        }
        // If any target is already present, the remaining reload respawns are cancelled.
        if (staticFound + groundFound + flyingFound > 0)
            reloadChecks = 0;

        if (CompletedPhase < 2)
        {
            // Spawns only the missing count, always at the first spawn points: with one static
            // target found, two are spawned, at bottom left and bottom right.
            for (int i = 0; i < staticSpawnLocs.Length - staticFound; i++)
            {
                creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(staticCreatureGUID), quest.owner.currentWorld, staticSpawnLocs[i].x, staticSpawnLocs[i].y, false);
                creature.allowAutoCleanup = false;
            }
        }

        // Ground targets are still needed while the phase is below 4, flying ones below 6.
        if (CompletedPhase < 4)
        {
            for (int i = 0; i < groundSpawnLocs.Length - groundFound; i++)
            {
                creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(groundCreatureGUID), quest.owner.currentWorld, groundSpawnLocs[i].x, groundSpawnLocs[i].y, false);
                creature.allowAutoCleanup = false;
            }
        }

        if (CompletedPhase < 6)
        {
            for (int i = 0; i < flyingSpawnLocs.Length - flyingFound; i++)
            {
                creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(flyingCreatureGUID), quest.owner.currentWorld, flyingSpawnLocs[i].x, flyingSpawnLocs[i].y, false);
                creature.allowAutoCleanup = false;
            }
        }
    }

    /// Remembers data, and shares it with the other players
    void UpdatePhase(Quest quest, int newState)
    {
        CompletedPhase = newState;

        //Tell everyone of the new state
        if (gc.net.IsServer)
        {
            NetOutgoingMessage msg = gc.net.CreateMessage((byte)0);
            msg.Write((byte)newState);
            quest.SendMessage(msg, true);
        }
    }

    /// <summary>
    /// Called on the client if the server has a quest message.
    /// </summary>
    public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
    {
        byte state = msg.ReadByte();
        CompletedPhase = state;
    }

    /// <summary>
    /// Later checks override earlier ones: phase 3 gives WorldLift1B, phase 5 gives WorldER1_Entry1
    /// and phase 6 gives Landing1Lift.
    /// </summary>
    void ReloadRecovery(Quest quest)
    {
        string locationName = "LandingPlat";
        if (CompletedPhase >= 2) locationName = "WorldLift1B";
        if (CompletedPhase >= 4) locationName = "WorldER1_Entry1";
        if (CompletedPhase >= 6) locationName = "Landing1Lift";

        quest.MoveOwnerTo("Tutorial1_Dungeon", locationName);
    }
}
