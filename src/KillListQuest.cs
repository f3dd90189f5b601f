/*
 * Runs a quest to kill set numbers of given creature types, optionally against a countdown, and
 * can spawn missing targets near the quest owner. GoalSetup fills four parallel arrays, indexed by
 * goal, on both add and load. Kills raise a count that is saved under "Target"+index; the server
 * then sends the index and new count to clients, and OnReceiveMessage writes them in. Countdown,
 * spawning, goal text and completion are driven only where the game is not a client.
 */
using UnityEngine;
using Lidgren.Network;
using System;

[FactoryAttribute("Quests", "KillListQuest")]
public class KillListQuest : QuestScript
{
    private int[] required;
    private int[] completed;
    private string[] targetNames;
    private string[] targetGUIDs;

    private bool spawnCreatures = false;
    private float timeLeft = -1.0f;
    private Timer updateTimer = new Timer(1.0);
    private Timer spawnTimer = new Timer(5.0);
    private System.Random random = new System.Random();

    /// <summary>
    /// Formats timeLeft as minutes and seconds by adding it to midnight. For example, 125 gives
    /// "02:05". Hours are dropped, so 3700 gives "01:40".
    /// </summary>
    public string Time
    {
        get
        {
            
            TimeSpan fromSpan = TimeSpan.FromSeconds(timeLeft);
            DateTime to = DateTime.Today.Add(fromSpan);
            return to.ToString("mm:ss");
        }
    }

    /// <summary>
    /// Stored in the quest's customData under "Failed". OnLoaded reads it to put a reloaded quest
    /// back into the failed state.
    /// </summary>
    public bool Failed
    {
        get
        {
            bool ret = false;
            customData.get<bool>("Failed", out ret);
            return ret;
        }

        set
        {
            customData.set("Failed", value);
        }
    }

    public override void OnAdded(Quest quest)
    {
        // The first spawn pass is scheduled after 2.0, shorter than the 5.0 interval OnUpdate sets
        // between later passes.
        spawnTimer.set(2.0);
        GoalSetup(quest);
    }

    public override void OnLoaded(Quest quest)
    {
        GoalSetup(quest);

        if(gc.net.IsClient)
            return;

        if(Failed)
        {
            quest.SetState(QuestState.Failed);
            return;
        }
    }
    /// <summary>
    /// Marks a creature only while its goal is still short of its required count. Once a goal is
    /// met, its creatures stop being marked.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker)
    {
        EoSEntity eoSEntity = marker as EoSEntity;
        if(eoSEntity!=null && eoSEntity.entityTypeID==EntityType.Creature)
        {
            Creature creature = (Creature)eoSEntity;
            if (creature == null)
            {
                return false;
            }
            for(int i =0; i < targetGUIDs.Length; i++)
            {
                if(creature.data.guid == targetGUIDs[i] && completed[i] < required[i])
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
    {
        switch(evt)
        {
            case QuestGameEvent.KilledEntity:
                Entity entity = (Entity)parameter;
                if(entity.entityTypeID == EntityType.Creature)
                {
                    Creature creature = (Creature)entity;
                    for(int i=0; i < targetGUIDs.Length; i++)
                    {
                        if(creature.data.guid == targetGUIDs[i])
                        {
                            // The count is capped at the requirement, so extra kills do not push a
                            // goal past its target. The break below credits only the first goal
                            // with a matching guid.
                            completed[i]++;
                            if (completed[i] > required[i])
                            {
                                completed[i] = required[i];
                            }
                            quest.customData.set("Target" + i, completed[i]);
                            UpdateGoals(quest);
                            CheckComplete(quest);
                            if (gc.net.IsServer)
                            {
                                NetOutgoingMessage netOutgoingMessage = gc.net.CreateMessage(0);
                                // The message is laid out as type byte 4, then the goal index,
                                // then the count. Each value is written as a single byte, so it
                                // carries only values 0 to 255.
                                netOutgoingMessage.Write((byte)4);
                                netOutgoingMessage.Write((byte)i);
                                netOutgoingMessage.Write((byte)completed[i]);
                                quest.info.SendSubjectMessage(quest, false, netOutgoingMessage);
                            }
                            break;                         
                        }
                    }
                }
                break;
        }        
    }

    public override void OnReceiveMessage(Quest quest, NetIncomingMessage msg)
    {
        // The index and count are read here; the leading type byte is not read in this method. An
        // out-of-range index is ignored.
        byte target = (byte)msg.ReadByte();
        byte newValue = (byte)msg.ReadByte();
        if (target < completed.Length)
        {
            completed[target] = newValue;
        }
    }

    public override void OnUpdate(Quest quest)
    {
        // Clients only receive counts; the server owns the timer, spawning and state changes.
        if (gc.net.IsClient)
        {
            return;
        }
        if(quest.State == QuestState.Complete || quest.State == QuestState.Failed)
            return;

        
        // A timeLeft of -1 means the quest is untimed and skips this block. Otherwise each
        // updateTimer expiry takes one second off. For example, MaxTime 90 fails the quest after
        // 90 expiries.
        if(timeLeft > 0.0f)
        {
            if(updateTimer.expired())
            {
                updateTimer.reset();
                timeLeft--;
                UpdateGoals(quest);
                if(timeLeft <= 0.0f)
                {
                    quest.SetState(QuestState.Failed);
                    quest.markToRemove = true;
                }
            }
        }

        if(spawnCreatures && spawnTimer.expired())
        {
            int spawnNumber = 10;
            // SpawnCap, with a default of 10, limits how many creatures one pass may spawn.
            // spawnNumber is decremented on each spawn and is also used in later goals' clamps, so
            // the cap is shared across all goals in the pass.
            quest.data.customData.getInt("SpawnCap", out spawnNumber, 10);
            spawnTimer.set(5.0);
            for (int i = 0; i < targetGUIDs.Length; i++)
            {
                // Missing kills, minus matching creatures already within 80 of the owner (up to 50
                // scanned). For example, required 8, completed 3 and cap 10 give 5; with 2 nearby,
                // 3 spawn attempts are made.
                int neededKills = Mathf.Clamp(required[i] - completed[i], 0, spawnNumber);
                
                Entity[] nearby = new Entity[50];
                quest.owner.currentWorld.getEntitiesInRange(quest.owner.pos, 80.0f, null, ref nearby);
                for(int n = 0; n < nearby.Length && neededKills>0; n++)
                {
                    if (nearby[n] != null)
                    {
                        if (nearby[n].entityTypeID == EntityType.Creature)
                        {
                            Creature creature = (Creature)nearby[n];
                            if (creature != null && creature.data.guid == targetGUIDs[i])
                            {
                                neededKills--;
                            }
                        }
                    }
                }
                Debug.Log("Need to spawn: " + neededKills);
                if (neededKills > 0)
                {
                    for (int k = 0; k < neededKills; k++)
                    {
                        Vector2 attemptPos = quest.owner.pos + quest.owner.random.Direction() * 4.0f;
                        CreatureData cData = EGame.i.getDatabase().getTangible<CreatureData>(targetGUIDs[i]);
                        // A position that fails the spawn check skips that attempt; it is not
                        // retried until the next pass.
                        if(cData != null && quest.owner.EOSWorld.GetValidSpawn(ref attemptPos, cData.size, false))
                        {
                            EGame.i.getCreatureFactory().Create(cData, quest.owner.currentWorld, attemptPos.x, attemptPos.y, false);
                            spawnNumber--;
                        }
                    }
                }

            }
        }
    }

    private void GoalSetup(Quest quest)
    {
        // A quest with no goal list fails at once and is marked for removal.
        if(quest.data.goals == null)
        {
            Debug.Log("No goals");
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        required = new int[quest.data.goals.Length];
        completed = new int[quest.data.goals.Length];
        targetNames = new string[quest.data.goals.Length];
        targetGUIDs = new string[quest.data.goals.Length];

        int trueTimeLeft = 0;
        // Without MaxTime, timeLeft is set to -1 to turn off the countdown, and updateTimer is
        // pushed far out.
        if(quest.data.customData.getInt("MaxTime", out trueTimeLeft,-1))
        {
            timeLeft = trueTimeLeft;
        }
        else
        {
            timeLeft = -1.0f;
            updateTimer.set(10000.0);
        }

        for (int i = 0; i < completed.Length; i++)
        {
            CreatureData cData = EGame.i.getDatabase().getTangible<CreatureData>(quest.data.goals[i].guid);
            // An unknown creature guid fails the whole quest and stops setup, leaving later goal
            // entries unfilled.
            if(cData==null)
            {
                Debug.Log("Invalid creature to hunt");
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
                return;
            }
            required[i] = quest.data.goals[i].count;
            // The && short-circuits on clients, so they keep 0 from the new array until server
            // messages arrive. The server restores saved counts, or 0 when none are saved.
            if(!(gc.net.IsClient) && !quest.customData.get<int>("Target" + i, out completed[i]))
            {
                completed[i] = 0;
            }
            targetGUIDs[i] = quest.data.goals[i].guid;
            targetNames[i] = cData.name;
            if(gc.net.IsServer)
            {
                NetOutgoingMessage netOutgoingMessage = gc.net.CreateMessage(0);
                netOutgoingMessage.Write((byte)4);
                netOutgoingMessage.Write((byte)i);
                netOutgoingMessage.Write((byte)completed[i]);
                quest.info.SendSubjectMessage(quest, false, netOutgoingMessage);
            }            
        }

        string currentMode = string.Empty;
        quest.data.customData.getString("CurrentMode", out currentMode, string.Empty);
        // Spawning is enabled only for these two CurrentMode values.
        if(currentMode == "SpawnCreatures" || currentMode == "HuntHostiles")
        {
            spawnCreatures = true;
        }

        if(gc.net.IsClient)
            return;

        UpdateGoals(quest);
        CheckComplete(quest);
    }

    private void UpdateGoals(Quest quest)
    {
        int counter = 0;

        
        // A timed quest puts the time line in slot 0 and shifts goal lines down by one. For
        // example, 2 goals use slots 1 and 2, showing text such as "3/8 name".
        if(timeLeft > -1.0f)
        {
            quest.SetGoalInfo(counter, string.Format("{0} Left", Time), true);
            counter++;
        }

        for (int i = 0; i < completed.Length; i++)
        {
            quest.SetGoalInfo(counter, string.Format("{0}/{1} {2}",
                                completed[i], required[i],
                                targetNames[i]),
                                (completed[i] >= required[i]));
            counter++;
        }
    }

    /// <summary>
    /// The quest is complete when every goal has reached its count. An empty, non-null goal list
    /// completes at once.
    /// </summary>
    private void CheckComplete(Quest quest)
    {
        bool complete = true;
        for (int i = 0; i < completed.Length && complete; i++)
        {
            if (completed[i] < required[i])
            {
                complete = false;
            }
        }
        if (complete)
        {
            quest.SetState(QuestState.Complete);
        }
    }
}
