/*
 * Builds a quest's definition from JSON once, at construction. Reward and goal entries come from
 * arrays under rootJson, each entry giving a GUID and a count. The other settings are read from
 * the data object, with defaults filled in where a key is missing. The two text helpers pass the
 * stored name and description through SynonymGenerator with a seed from the caller.
 */
using System;
using UnityEngine;
using Jurassic;
using Jurassic.Compiler;
using Lidgren.Network;
using LitJson;

[Factory("Tangibles", "quest")]
public class QuestData : TangibleData
{
    //The text on each of the individual required goals of the quest
    public string[] goalsText;

    public Reward[] rewards;
    public Reward[] goals;

    public string teleportToDungeon;
    public string nestedLootGUID;
    public int nestedLootRolls;

    public string chainQuestGUID;
    public bool repeatable;
    public bool abortable;

    public bool local;

    public bool billboard;
    public float listingTime;
    public Vector2 depthRange;

    public string npcGUID;
    public string npcFlag;
    public bool daily;

    public bool silent;
    public int scienceXP;

    public QuestData(JsonData data)
        : base(data)
    {
        // rewards stays null when the key is missing or is not an array; Quests.CollectReward
        // checks for null before looping over it.
        if (rootJson.Contains("rewards") && rootJson["rewards"].IsArray)
        {
            JsonData rewardList = rootJson["rewards"];

            rewards = new Reward[rewardList.Count];

            for (int i = 0; i < rewardList.Count; i++)
            {
                JsonData reward = rewardList[i];

                getString(reward, "GUID", out rewards[i].guid);
                getInt(reward, "count", out rewards[i].count);
            }
        }

        // Goals use the same GUID and count shape as rewards, and they are likewise left null when
        // there is no array.
        if (rootJson.Contains("goals") && rootJson["goals"].IsArray)
        {
            JsonData goalList = rootJson["goals"];

            goals = new Reward[goalList.Count];

            for (int i = 0; i < goalList.Count; i++)
            {
                JsonData goal = goalList[i];

                getString(goal, "GUID", out goals[i].guid);
                getInt(goal, "count", out goals[i].count);
            }
        }
        getString(data, "teleport_to_dungeon", out this.teleportToDungeon);
        getString(data, "nested_loot_guid", out this.nestedLootGUID);
        // getInt reports whether the key was read; when it was not, nestedLootRolls falls back to
        // 1 for CollectReward's loot table call.
        if (!getInt(data, "nested_loot_rolls", out this.nestedLootRolls))
        {
            this.nestedLootRolls = 1;
        }

        getString(data, "chain_quest_guid", out this.chainQuestGUID);

        getBoolean(data, "repeatable", out this.repeatable);

        getBoolean(data, "local", out this.local);

        // The billboard flag is read from the in_game_listing key, not from a key of its own name.
        getBoolean(data, "in_game_listing", out this.billboard);
        getFloat(data, "listing_time", out this.listingTime);
        getVector2(data, "depth_range", out this.depthRange);

        // Quests stay abortable unless the JSON gives an abortable value that is false.
        if (!getBoolean(data, "abortable", out this.abortable))
        {
            this.abortable = true;
        }

        getString(data, "npc", out this.npcGUID);
        getString(data, "npc_flag", out this.npcFlag);

        if (!getBoolean(data, "daily", out this.daily))
        {
            this.daily = false;
        }

        // The silent flag comes from the tutorial key; when it is true, CompleteQuest skips the
        // completion banner and sound.
        if (!getBoolean(data, "tutorial", out this.silent))
        {
            this.silent = false;
        }

        if (!getInt(data, "science_xp", out this.scienceXP))
        {
            this.scienceXP = 0;
        }
    }

    public string GetTitle(int seed)
    {
        return SynonymGenerator.Process(this.name, seed);
    }

    public string GetDescription(int seed)
    {
        // The seed is shifted by a fixed offset, so the title and the description are processed
        // with different seeds from one caller seed.
        return SynonymGenerator.Process(this.desc, seed + 1337);
    }



}
