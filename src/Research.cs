/*
 * Holds XP per knowledge category. Each category's knowledge entries are sorted once, in a static
 * table shared by all instances. The current step in a category is found by counting the entries
 * whose requirement the XP has reached. AddXP raises XP up to the last entry's requirement and
 * grants the rewards of each entry newly reached. Load re-grants the rewards for everything
 * already reached. LoadKnowledges must run before XP is added, loaded or queried, because every
 * method indexes into sortedKnowledgeData. Setup stores the player that receives quests, lore and
 * schematics, and unlocks the starting categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zlib;
using UnityEngine;

/// <summary>
/// Tracks research progress of the local player. Data includes knowledges earned, rates, XP, etc.
/// </summary>
public class Research
{
    private const ushort RESEARCH_VERSION = 3;

    private PlayerEntity player;

    private uint[] knowledgeXP = new uint[(int)KnowledgeCategory.Count];
    public bool[] UnlockedKnowledges = new bool[(int)KnowledgeCategory.Count];
    /// <summary>
    /// Static and shared by every Research instance. Each category's list is filled and sorted by
    /// LoadKnowledges.
    /// </summary>
    public static List<KnowledgeData>[] sortedKnowledgeData = new List<KnowledgeData>[(int)KnowledgeCategory.Count];

    public event OnResearchKnowledgeXPChange onChange;

    public void Setup(PlayerEntity player)
    {
        this.player = player;

        // These thirteen categories start unlocked, and the UI is told about each one.
        UnlockedKnowledges[(int)KnowledgeCategory.BaseConstruction] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.FighterArmor] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.BuilderArmor] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.ExplorerArmor] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.PhaseWeapons] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.MeleeWeapons] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.Companions] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.Consumables] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.EnergyWeapons] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.ProjectileWeapons] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.Transportation] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.Utilities] = true;
        UnlockedKnowledges[(int)KnowledgeCategory.Research] = true;

        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.BaseConstruction);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.FighterArmor);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.BuilderArmor);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.ExplorerArmor);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.PhaseWeapons);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.MeleeWeapons);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.Companions);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.Consumables);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.EnergyWeapons);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.ProjectileWeapons);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.Transportation);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.Utilities);
        StatsUIAPI.OnKnowledgeUnlocked(KnowledgeCategory.Research);
    }

    public static void LoadKnowledges(TangibleDatabase database)
    {
        // A fresh list is created for every category first, so categories without entries are
        // empty instead of null.
        for (int i = 0; i < sortedKnowledgeData.Length; i++)
        {
            sortedKnowledgeData[i] = new List<KnowledgeData>();
        }

        List<KnowledgeData> datas = database.getTangibles<KnowledgeData>();
        foreach (KnowledgeData d in datas)
        {
            sortedKnowledgeData[(int)d.category].Add(d);
        }

        KnowledgeComparer comparer = new KnowledgeComparer();
        for (int i = 0; i < sortedKnowledgeData.Length; i++)
        {
            sortedKnowledgeData[i].Sort(comparer);
        }
    }

    /// <summary>
    /// Sets each category's XP to 0 and raises onChange with the rank-upgrade flag set. Unlocked
    /// categories are left as they are.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < knowledgeXP.Length; i++)
        {
            knowledgeXP[i] = 0;
            if (onChange != null)
                onChange((KnowledgeCategory)i, 0, true);
        }
    }

    public uint GetXP(KnowledgeCategory category)
    {
        return knowledgeXP[(int)category];
    }

    public void AddXP(KnowledgeCategory category, uint amount, bool doEvent = true, SchematicList schematicList = null)
    {
        // GetCurrentIndex counts the entries reached, so subtracting 1 gives the index of the last
        // entry reached.
        int oldIndex = GetCurrentIndex(category);

        oldIndex -= 1;

        // Checked before clamping, using the unclamped sum. It is true when the first entry not
        // yet reached is reached by the new total.
        bool wasRankUpgrade = IsRankUpgrade(category, knowledgeXP[(int)category], knowledgeXP[(int)category] + amount);

        // XP is capped at the requirement of the category's last entry, so the category must have
        // at least one entry. For example, with requirements 0, 100 and 250, an XP of 90 plus 200
        // is stored as 250.
        knowledgeXP[(int)category] = (uint)Mathf.Clamp(amount + knowledgeXP[(int)category], 0, sortedKnowledgeData[(int)category][sortedKnowledgeData[(int)category].Count - 1].xpRequirement);

        if (!gc.net.IsClient && player != null)
            player.Stats.quests.SendGameEvent(QuestGameEvent.ReceivedResearchXP, new object[] { category, amount, wasRankUpgrade });

        if (wasRankUpgrade)
        {
            // Continuing that example: the old index is 0 and the new index is 2, so the loop
            // grants the rewards of entries 1 and 2.
            int newIndex = GetCurrentIndex(category) - 1;
            for (int i = oldIndex + 1; i < newIndex + 1; i++)
            {
                // The banner and sound appear only when a local player exists and the category is
                // not Tutorial; rewards are granted either way.
                if (EGame.i.getLocalPlayer() != null && category != KnowledgeCategory.Tutorial)
                {
                    BannerTextUIAPI.AddBannerPopup("|bannerNewKnowledge|");
                    gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("sndConstructed"), false);
                }

                GiveRewards(category, i, schematicList);
            }
        }

        if (doEvent && onChange != null)
            onChange(category, knowledgeXP[(int)category], wasRankUpgrade);
    }

    public int GetXPRemainingInCategory(KnowledgeCategory category)
    {
        // The last entry's requirement minus the current XP. This is 0 once the category is full.
        return sortedKnowledgeData[(int)category][sortedKnowledgeData[(int)category].Count - 1].xpRequirement - (int)(knowledgeXP[(int)category]);
    }

    private void GiveRewards(KnowledgeCategory category, int rank, SchematicList schematicList = null)
    {
        // The rank here is an index into the sorted entry list, not a count of RankUp marks.
        KnowledgeData rankData = sortedKnowledgeData[(int)category][rank];

        // Schematics go to the list that was passed in when there is one, otherwise to the
        // player's own schematics. With neither, nothing is learned.
        foreach (string schematic in rankData.schematicGUIDs)
            if (schematicList != null)
                schematicList.Learn(schematic, false);
            else if (player != null)
                player.Container.getSchematics().Learn(schematic, false);

        // KnowledgeCategory.Count means the entry unlocks no category.
        if (rankData.unlockedCategory != KnowledgeCategory.Count)
        {
            UnlockedKnowledges[(int)rankData.unlockedCategory] = true;
            StatsUIAPI.OnKnowledgeUnlocked(rankData.unlockedCategory);
        }

        // Quests and lore are granted only on a non-client with a player.
        if (!gc.net.IsClient && player != null && rankData.questUnlock != "")
            player.Stats.quests.AddQuest(rankData.questUnlock);

        if (!gc.net.IsClient && player != null && rankData.loreUnlockGUID != "")
            player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>(rankData.loreUnlockGUID), (byte)rankData.loreUnlockPage);

        // Unlock building construction loreData
        if(player != null)
            if (category == KnowledgeCategory.BaseConstruction && rank == 1)
            {
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("shieldGenExp"), 0);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("shieldGenExp"), 1);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("shieldGenExp"), 2);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("shieldGenExp"), 3);
            }

        if(player != null)
            if (category == KnowledgeCategory.Transportation && rank == 1)
            {
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("greyhoundPL"), 0);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("greyhoundPL"), 1);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("greyhoundPL"), 2);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("greyhoundPL"), 3);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("greyhoundPL"), 4);
                player.Stats.codex.UnlockLore(EGame.i.getDatabase().getTangible<LoreData>("greyhoundPL"), 5);
            }
    }

    /// <summary>
    /// Counts entries from the start until the first requirement above the XP. With requirements 0,
    /// 100 and 250 and an XP of 180, the result is 2.
    /// </summary>
    public int GetCurrentIndex(KnowledgeCategory category)
    {
        List<KnowledgeData> knowledgeList = sortedKnowledgeData[(int)(category)];
        int curIndex = 0;
        for (int i = 0; i < knowledgeList.Count; i++)
        {
            if (knowledgeList[i].xpRequirement <= knowledgeXP[(int)category])
                curIndex++;
            else
                break;
        }

        return curIndex;
    }

    public int GetTotalXPRequired()
    {
        int total = 0;
        for (int i = 0; i < (int)KnowledgeCategory.Count; i++)
        {
            List<KnowledgeData> knowledgeList = sortedKnowledgeData[i];
            if (knowledgeList.Count > 0)
            {
                KnowledgeData data = knowledgeList[knowledgeList.Count - 1];
                total += data.xpRequirement;
            }
        }

        return total;
    }

    public int GetTotalXPAquired()
    {
        int total = 0;
        for (int i = 0; i < (int)KnowledgeCategory.Count; i++)
        {
            total += (int)knowledgeXP[i];
        }
        return total;
    }

    /// <summary>
    /// Version 1 data is read and skipped, leaving XP unchanged. Versions below 3 hold one fewer
    /// category value, so the last category is not read.
    /// </summary>
    public void Load(System.IO.BinaryReader reader, SchematicList schematicList)
    {
        ushort version = reader.ReadUInt16();

        //NOTE: Version 1 pre region change, skip old values
        if (version == 1)
        {
            for (int i = 0; i < 12; i++)
            {
                reader.ReadInt32();
            }
        }
        else
        {
            int len = knowledgeXP.Length;
            if (version < 3)
                len--;

            for (int i = 0; i < len; i++)
            {
                // The stored value is added to the XP already held and then capped at the category
                // maximum.
                knowledgeXP[i] = (uint)Mathf.Clamp((uint)reader.ReadInt32() + knowledgeXP[i], 0, sortedKnowledgeData[i][sortedKnowledgeData[i].Count - 1].xpRequirement);

                int index = GetCurrentIndex((KnowledgeCategory)i);
                // Grants the rewards of every entry already reached, so the schematics and unlocks
                // are rebuilt after loading.
                for (int j = 0; j < index; j++)
                {
                    GiveRewards((KnowledgeCategory)i, j, schematicList);
                }
            }
        }
    }

    public void Flush(System.IO.BinaryWriter writer)
    {
        // The version goes first as a ushort, followed by one uint per category.
        writer.Write(RESEARCH_VERSION);

        for (int i = 0; i < knowledgeXP.Length; i++)
        {
            writer.Write(knowledgeXP[i]);
        }
    }

    /// <summary>
    /// Finds the first entry whose requirement is above the old XP and reports whether the new XP
    /// reaches it. When every entry is already reached, it returns false.
    /// </summary>
    private bool IsRankUpgrade(KnowledgeCategory category, uint knowledgeXPBefore, uint knowledgeXPAfter)
    {
        List<KnowledgeData> knowledgeList = sortedKnowledgeData[(int)(category)];

        for (int i = 0; i < knowledgeList.Count; i++)
        {
            if (knowledgeList[i].xpRequirement > knowledgeXPBefore)
                if (knowledgeList[i].xpRequirement <= knowledgeXPAfter)
                    return true;
                else
                    return false;
        }

        return false;
    }

    /// <summary>
    /// Like GetCurrentIndex, but only entries marked RankUp are counted.
    /// </summary>
    public int GetCurrentRank(KnowledgeCategory category)
    {
        List<KnowledgeData> knowledgeList = sortedKnowledgeData[(int)(category)];
        int curIndex = 0;
        for (int i = 0; i < knowledgeList.Count; i++)
        {
            if (knowledgeList[i].markType != KnowledgeMarkType.RankUp)
                continue;

            if (knowledgeList[i].xpRequirement <= knowledgeXP[(int)category])
                curIndex++;
            else
                break;
        }

        return curIndex;
    }

    /// <summary>
    /// lastData becomes the last RankUp entry reached and nextData the first one not yet reached.
    /// The rank is written only when a next entry exists.
    /// </summary>
    public void GetCurrentRankData(KnowledgeCategory category, ref int rank, ref KnowledgeData lastData, ref KnowledgeData nextData)
    {
        lastData = null;
        nextData = null;

        List<KnowledgeData> knowledgeList = sortedKnowledgeData[(int)(category)];

        for (int i = 0; i < knowledgeList.Count; i++)
        {
            if (knowledgeList[i].markType != KnowledgeMarkType.RankUp)
                continue;

            if (knowledgeList[i].xpRequirement <= knowledgeXP[(int)category])
                lastData = knowledgeList[i];

            if (knowledgeList[i].xpRequirement > knowledgeXP[(int)category])
            {
                rank = GetCurrentRank(category);
                nextData = knowledgeList[i];
                break;
            }
        }
    }

    /// <summary>
    /// Collects the marked entries (with or without a description) that come after startData, or
    /// from the beginning when startData is null, up to the next RankUp entry.
    /// </summary>
    public List<KnowledgeData> GetMarkedBetweenRank(KnowledgeCategory category, KnowledgeData startData)
    {
        List<KnowledgeData> retList = new List<KnowledgeData>();
        List<KnowledgeData> knowledgeList = sortedKnowledgeData[(int)(category)];

        bool found = false;
        for (int i = 0; i < knowledgeList.Count; i++)
        {
            KnowledgeData d = knowledgeList[i];

            if (startData != null)
            {
                if (found == false && d == startData)
                {
                    found = true;
                    continue;
                }
            }
            else 
                found = true;

            if (found)
            {
                if (d.markType == KnowledgeMarkType.RankUp)
                {
                    return retList;
                }
                else if (d.markType == KnowledgeMarkType.MarkWithDesc || d.markType == KnowledgeMarkType.MarkedNoDesc)
                {
                    retList.Add(d);
                }
            }
        }

        return retList;
    }

    public int GetNextRankXPRequired(KnowledgeCategory knowledgeCategory)
    {
        int curRank = GetCurrentRank(knowledgeCategory);
        int curRankXP = 0;
        int nextRankXP = 0;
        KnowledgeData lastData = null;
        KnowledgeData nextData = null;

        int xp = (int)GetXP(knowledgeCategory);

        GetCurrentRankData(knowledgeCategory, ref curRank, ref lastData, ref nextData);

        if (lastData != null)
            curRankXP = lastData.xpRequirement;
        if (nextData != null)
            nextRankXP = nextData.xpRequirement;

        // This reduces to nextRankXP - xp. For example, with a next requirement of 250 and 180 XP,
        // the result is 70.
        return nextRankXP - curRankXP - (xp - curRankXP);
    }
}
