/*
 * Host-side quest script that completes the quest on its first update, grants science XP to the
 * owner, and adds the same amount to a running total kept in the linked NPC's custom data. When
 * that total reaches the goal, a named flag is raised on the NPC. Reward, goal and flag name come
 * from the quest's custom data, with defaults.
 */
using UnityEngine;
using System;

[Factory("Quests", "BrainleyScienceQuest")]
public class BrainleyScienceQuest : QuestScript
{
    public override void OnUpdate(Quest quest)
    {
        if (gc.net.IsClient)
            return;

        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed)
        {
            return;
        }

        // Set first, so the completed-state check above stops later updates from granting the
        // reward again.
        quest.SetState(QuestState.Complete);

        int xpReward = 1000;
        int xpGuage = 9000;
        string flagString = "questTwo";
        quest.data.customData.getInt("xpReward", out xpReward, 1000);
        quest.data.customData.getInt("xpGuage", out xpGuage, 9000);
        quest.data.customData.getString("requestFlag", out flagString, "questTwo");

        quest.owner.Stats.ConsumeScienceXP(xpReward);


        if (quest.data.npcGUID == string.Empty)
        {
            return;
        }


        NPC riley = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(quest.data.npcGUID);

        if (riley == null)
        {
            return;
        }

        int custom;

        riley.customData.get("Actual_XP", out custom);

        Debug.Log("Custom: " + custom + " goal xp: " + xpGuage);
        Console.WriteLine("Custom: " + custom + " goal xp: " + xpGuage);

        // The flag is raised when the old total plus this reward meets the goal; for example, 8000
        // + 1000 against 9000 sets it.
        if (custom + xpReward >= xpGuage)
        {

            Debug.Log("setting Flag " + flagString + " to true by name on NPC :" + riley.data.guid);
            Console.WriteLine("setting Flag " + flagString + " to true by name on NPC :" + riley.data.guid);

            riley.SetFlag(flagString, true);
        }
        custom += xpReward;
        riley.customData.set("Actual_XP", custom);


    }
}
