/*
 * Tracks a player's active and completed quests and routes game traffic to them. Quests enter
 * through AddQuest or Load. On a server, each one is registered as a network subject scoped to the
 * player's observer. Load only reads and stores quests, and Setup then attaches the player, change
 * handler and registration to everything already in the list. Update and SendGameEvent forward to
 * each active quest, while completion or abort removes it, and CompleteQuest also grants rewards
 * and starts any chained quest. Listener notifications are posted to the main thread through
 * ThreadEvents. Flush and Load write and read a versioned binary record of both lists.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Jurassic.Library;
using Lidgren.Network;

public class QuestListingInfo
{
    public QuestData quest;
    public float timeRemaining;
    public int seed;
    public bool taken;
}

public class Quests
{
    public List<QuestData> completedQuests = new List<QuestData>();
    public List<Quest> activeQuests = new List<Quest>();

    private HashSet<string> activeQuestsGUIDs = new HashSet<string>();

    /// <summary>
    /// Written first by Flush, and passed to each quest's Load alongside the version read from the
    /// stream.
    /// </summary>
    private const ushort CURRENT_VERSION = 2;

    public event OnQuestEvent onQuestEvent;

    private PlayerEntity player;

    public void Setup(PlayerEntity player)
    {
        this.player = player;

        foreach (Quest q in activeQuests)
        {
            q.onChanged += onQuestChanged;
            q.owner = player;

            q._Reloaded();

            if (gc.net.IsServer)
            {
                q.info.networkScope = NetworkScope.Observer;
                q.info.targetObserver = player.playerLink.client.observer;
                gc.net.RegisterSubject(q);
            }
        }

        // Lets the marker renderer ask this player's quests whether a marker should show a check
        // mark.
        EGame.i.eventMarkerRenderer.AddCheckMarkEvent(onCheckMarked);
    }

    /// <summary>
    /// Returns true as soon as one active quest marks the marker.
    /// </summary>
    private bool onCheckMarked(IEventMarker marker)
    {
        for (int i = 0; i < activeQuests.Count; ++i)
        {
            if (activeQuests[i].checkMarked(marker))
                return true;
        }

        return false;
    }

    public bool HasQuest(string guid)
    {
        for (int i = 0; i < activeQuests.Count; ++i)
        {
            if (activeQuests[i].data.guid == guid)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Duplicates are not checked here; the string overload skips GUIDs that are already active.
    /// addMessage chooses the _Added callback for new quests or _Reloaded for restored ones.
    /// </summary>
    public void AddQuest(Quest quest, bool addMessage = true)
    {
        // Dont add a new instance of a completed quist whose owner choose to not
        // allow replay
        if (quest.data.repeatable == false && completedQuests.Contains(quest.data))
            return;

        quest.owner = player;
        quest.onChanged += onQuestChanged;

        activeQuests.Add(quest);

        if (addMessage)
            quest._Added();
        else
            quest._Reloaded();

        // Registration needs a player, so quests added before Setup are registered by Setup
        // instead.
        if (gc.net.IsServer && player != null)
        {
            quest.info.networkScope = NetworkScope.Observer;
            quest.info.targetObserver = player.playerLink.client.observer;
            gc.net.RegisterSubject(quest);
        }

        ThreadEvents.AddThreadMessage(Threads.Main, (msg) =>
        {
            if (this.onQuestEvent != null)
                this.onQuestEvent(QuestEventType.Added, quest);
        });
    }

    public Quest GetActiveQuest(string guid)
    {
        foreach (Quest a in activeQuests)
            if (a.data.guid == guid)
                return a;
        return null;
    }

    public void AddQuest(string guid, int seed = 0)
    {
        Quest already_in_quest_list = GetActiveQuest(guid);
        if (already_in_quest_list != null)
            return;

        // An unknown GUID adds nothing.
        QuestData questData = EGame.i.getDatabase().getTangible<QuestData>(guid);
        if (questData == null) return;

        Quest quest = new Quest(questData, seed);
        AddQuest(quest, true);
    }

    /// <summary>
    /// Every change is forwarded as an Update event, whatever type the quest reported.
    /// </summary>
    void onQuestChanged(QuestEventType type, Quest quest)
    {
        ThreadEvents.AddThreadMessage(Threads.Main, (msg) =>
        {
            if (this.onQuestEvent != null)
                this.onQuestEvent(QuestEventType.Update, quest);
        });
    }

    public void AbortQuest(Quest quest, bool sendCallback = true)
    {
        // The abort callback runs while the quest is still in the active list.
        if (sendCallback)
            quest._Aborted();

        lock (activeQuests)
            activeQuests.Remove(quest);

        if (gc.net.IsServer)
            gc.net.UnregisterSubject(quest);

        ThreadEvents.AddThreadMessage(Threads.Main, (msg) =>
        {
            if (this.onQuestEvent != null)
                this.onQuestEvent(QuestEventType.Abort, quest);
        });
    }

    /// <summary>
    /// A refusal from any one quest vetoes the craft.
    /// </summary>
    public bool ValidateCraft(SchematicData data, int count)
    {
        lock (activeQuests)
        {
            for (int i = 0; i < activeQuests.Count; i++)
                if (!activeQuests[i].OnValidateCraft(data, count))
                    return false;
        }

        return true;
    }

    public void Update()
    {
        List<Quest> removeList = new List<Quest>();

        lock (activeQuests)
        {
            for (int i = 0; i < activeQuests.Count; i++)
            {
                // Marked quests are collected under the lock and finished after the loop: a
                // Complete state completes, and any other state aborts.
                if (activeQuests[i].markToRemove)
                    removeList.Add(activeQuests[i]);
                else
                    activeQuests[i].Update();
            }
        }

        for (int i = 0; i < removeList.Count; i++)
        {
            if (removeList[i].State == QuestState.Complete)
                removeList[i].Complete();
            else
                removeList[i].Abort();
        }

        removeList.Clear();
    }

    public void SendGameEvent(QuestGameEvent evt, object parameter)
    {
        lock (activeQuests)
        {
            List<Quest> tempList = new List<Quest>(activeQuests);
            
            //the loop was changed to use a copy of the activeQuest list since some of the quests 
            // modify the accually list in response to events ( add npc talk response quest ) causes 
            // a concurrency exception 
            foreach(Quest quest in tempList)
            {
                quest.OnGameEvent(evt, parameter);
            }
        }
    }

    public void CompleteQuest(Quest quest)
    {
        // A daily quest also triggers the NPC's "Reset Coord Offset" special for this player.
        if (quest.data.npcGUID != string.Empty)
        {
            NPC npc = EGame.i.getOverworld().npcManager.GetRegisteredNPCByGUID(quest.data.npcGUID);

            if (npc != null)
            {
                if (quest.data.npcFlag != string.Empty)
                    npc.SetFlag(quest.data.npcFlag, true);

                if (quest.data.daily)
                    npc.ActivateSpecial("Reset Coord Offset", player);
            }
        }

        // Rewards are granted before the quest leaves the active list and is recorded as
        // completed.
        CollectReward(quest.data);

        lock (activeQuests)
            activeQuests.Remove(quest);

        completedQuests.Add(quest.data);

        quest._Completed();

        if (gc.net.IsServer)
            gc.net.UnregisterSubject(quest);

        // Chained quests are added only when not a client, and AddQuest by GUID ignores one that
        // is already active.
        if (!gc.net.IsClient && quest.data.chainQuestGUID != string.Empty)
        {
            this.AddQuest(quest.data.chainQuestGUID);
        }

        ThreadEvents.AddThreadMessage(Threads.Main, (msg) =>
        {
            if (quest.data.silent == false)
            {
                BannerTextUIAPI.AddBannerPopup("Quest Completed");
                gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("Sounds/famicom/get_item"), false);
            }

            if (this.onQuestEvent != null)
                this.onQuestEvent(QuestEventType.Complete, quest);
        });
    }


    /// <summary>
    /// Rewards are granted only when not a client and only once a player is set.
    /// </summary>
    public void CollectReward(QuestData questData, SchematicList schematicList = null)
    {
        if (gc.net.IsClient) return;
        if (player == null) return;
        Reward[] reward = questData.rewards;

        if (reward != null)
        {
            foreach (Reward r in reward)
            {
                TangibleData tangible = EGame.i.getDatabase().getTangible<TangibleData>(r.guid);

                // Schematic rewards are learned rather than given, into schematicList when one is
                // passed. Other known tangibles become items with the reward's count, and unknown
                // GUIDs are skipped.
                if (tangible is SchematicData)
                {
                    if (schematicList != null)
                        schematicList.Learn(r.guid, false);
                    else
                        player.Container.schematicList.Learn(r.guid, false);
                }
                else if (tangible != null)
                {
                    Item item = new Item();
                    item.TangibleGUID = tangible.guid;
                    item.Charges = r.count;
                    player.Container.AddReward(item);
                }
            }
        }

        if (questData.nestedLootGUID != string.Empty)
        {
            NestedLootTableData nestedLootTable = EGame.i.getDatabase().getTangible<NestedLootTableData>(questData.nestedLootGUID);

            if (nestedLootTable != null)
            {
                // nestedLootRolls is 1 when the quest JSON leaves it out.
                List<Item> loot = nestedLootTable.getLoot(questData.nestedLootRolls, 0f);

                if (loot.Count > 0)
                    player.Container.AddRewards(loot);
            }
        }

        if (questData.scienceXP > 0)
            player.Stats.AddScienceXP(questData.scienceXP);
    }

    public void Load(BinaryReader reader, SchematicList schematicList = null)
    {
        // The stored version is handed to each quest's Load together with CURRENT_VERSION.
        ushort verison = reader.ReadUInt16();

        int completedCount = reader.ReadInt32();
        for (int i = 0; i < completedCount; i++)
        {
            QuestData quest = EGame.i.getDatabase().getTangible<QuestData>(reader.ReadString());

            if (quest == null) continue;

            completedQuests.Add(quest);
            // Each completed quest's rewards go through CollectReward as the list is read, with
            // schematics going to schematicList when it is given.
            CollectReward(quest, schematicList);
        }

        int activeCount = reader.ReadInt32();
        for (int i = 0; i < activeCount; i++)
        {
            string questGUID = reader.ReadString();

            // An empty GUID marks an entry that Flush wrote without quest data, so nothing else
            // follows it in the stream.
            if (questGUID == string.Empty)
                continue;

            Quest quest = new Quest(questGUID);
            quest.owner = this.player;
            quest.Load(reader, verison, CURRENT_VERSION);

            // On a client the quest is still read, which keeps the stream position right, but it
            // is not kept.
            if (!gc.net.IsClient)
            {
                lock (activeQuests)
                    activeQuests.Add(quest);
            }
        }
    }

    /// <summary>
    /// Layout is the version, the completed count and GUIDs, then the active count and, for each
    /// active quest, a GUID followed by that quest's own data.
    /// </summary>
    public void Flush(BinaryWriter writer)
    {
        writer.Write(CURRENT_VERSION);

        writer.Write(completedQuests.Count);
        foreach (QuestData cq in completedQuests)
            writer.Write(cq.guid);

        lock (activeQuests)
        {
            writer.Write(activeQuests.Count);
            foreach (Quest q in activeQuests)
            {
                if (q.data == null)
                    writer.Write(string.Empty);
                else
                {
                    writer.Write(q.data.guid);
                    q.Flush(writer, CURRENT_VERSION);
                }
            }
        }
    }

    /// <summary>
    /// Unregisters every active quest and empties the list; completedQuests is kept.
    /// </summary>
    public void OnDisconnected()
    {
        lock (activeQuests)
        {
            foreach (Quest q in activeQuests)
                ENet.i.UnregisterSubject(q);
            activeQuests.Clear();
        }
    }
}
