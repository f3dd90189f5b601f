/*
 * A server-side chase quest that first waits 60 units, then checks once per spawnTimer tick where
 * the owner stands relative to the NPC with GUID "Dennis". The first phase waits until the owner
 * is more than 100 units away and then updates both goals. After that, coming within 70 tops up
 * the nearby "EnergyInvestor" creatures to 15, and coming within 10 completes the quest. GoalSetup
 * runs both on add and on load so frogData is resolved again after a load.
 */
using System;
using UnityEngine;

[Factory("Quests", "DennisSpawnQuest")]
public class DennisSpawnQuest : QuestScript
{
    string frogSpawn = "EnergyInvestor";
    CreatureData frogData;
    Timer spawnTimer = new Timer(1);
    Timer calmTimer = new Timer(60);
    bool calmed;


    System.Random random = new System.Random();

    public override void OnAdded(Quest quest)
    {
        GoalSetup(quest);
    }

    public override void OnLoaded(Quest quest)
    {
        GoalSetup(quest);
    }

    public override void OnUpdate(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed)
            return;

        // Checks are paused while the owner is outside the Overworld. The calm delay also counts
        // down during this time because it is a timer.
        if (quest.owner.currentWorld == null || quest.owner.currentWorld.name != "Overworld")
            return;

        if (!calmTimer.expired())
            return;

        if (spawnTimer.expired())
        {
            spawnTimer.reset();

            NPC Dennis = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID("Dennis");
            if (Dennis == null)
                return;

            float dist = Vector2.Distance(quest.owner.pos, Dennis.pos);

            // Phase one. The quest only becomes dangerous after the owner has been more than 100
            // units away once.
            if (!calmed)
            {
                if (dist > 100)
                {
                    quest.SetGoalInfo(0, "[Nanashi]:Don't go near Dennis", true);
                    quest.SetGoalInfo(1, "[Nanashi]:You better be running right now", false);
                    calmed = true;
                }
                return;
            }

            // These checks are independent. Within 10 units, creatures are topped up in the same
            // tick that completes the quest.
            if (dist < 70)
                createCreatures(quest, Dennis);

            if (dist < 10)
                quest.SetState(QuestState.Complete);
        }
    }

    private void GoalSetup(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        frogData = EGame.i.getDatabase().getTangible<CreatureData>(frogSpawn);

        quest.SetGoalInfo(0, "[Nanashi]:Don't go near Dennis", false);
        quest.SetGoalInfo(1, "[Nanashi]:You better be running right now", false);
    }



    /// <summary>
    /// Counts creatures with GUID frogSpawn among up to 50 entities within 80 of the NPC, then
    /// creates enough to reach 15. For example, 9 found means 6 created, and 15 or more means none.
    /// All appear 2 units above the NPC.
    /// </summary>
    public void createCreatures(Quest quest, NPC dennis)
    {
        if (dennis == null || frogData == null)
            return;

        if (quest.State != QuestState.Active)
            return;

        int amt = 0;

        Entity[] test = new Entity[50];
        quest.owner.currentWorld.getEntitiesInRange(dennis.pos, 80, null, ref test);

        for (int i = 0; i < test.Length; i++)
        {
            // Slots are read from the front until the first empty one.
            if (test[i] == null)
                break;

            if (test[i].entityTypeID == (int)EntityType.Creature)
            {
                if (((Creature)test[i]).data.guid == frogSpawn)
                    amt++;
            }
        }

        for (int i = amt; i < 15; i++)
        {
            EGame.i.getCreatureFactory().Create(frogData, quest.owner.currentWorld, dennis.pos.x, dennis.pos.y - 2);
        }
    }
}
