/*
 * Runs a timed treasure hunt. A creature of the target kind is placed on natural terrain some
 * distance from the owner, and the owner must clear the tiles around it and then activate it.
 * Where gc.net.IsClient is false, OnUpdate runs once per timer expiry: it chooses and stores
 * Location, spawns the creature on a later tick, ticks the countdown and writes a distance or
 * direction hint. OnGameEvent starts a reward sequence through localState once CheckCleared finds
 * no natural tiles around the activated creature. The sequence grants loot at step 4 and, after
 * step 6, kills the creature and completes the quest; OnAbort kills the spawned creature.
 */
using UnityEngine;
using System;

[Factory("Quests", "BillboardTreasureQuest")]
public class BillboardTreasureQuest : QuestScript
{
    /// <summary>
    /// 0 means the sequence has not started. OnGameEvent sets it to 1 and each later tick adds one,
    /// so loot drops on the third tick after activation (value 4) and the quest ends on the sixth
    /// (value 7).
    /// </summary>
    int localState = 0;
    CreatureData cData = null;
    /// <summary>
    /// Not kept in customData, so after a reload it is null and OnUpdate spawns a new creature at
    /// the saved Location.
    /// </summary>
    Creature spawnedCreature = null;

    string targetName = string.Empty;

    float timeLeft = 600;
    Timer updateTimer = new Timer(1);
    /// <summary>
    /// Created in OnAdded and OnLoaded past the client check; OnUpdate's spawn code also runs only
    /// off the client.
    /// </summary>
    System.Random random;

    #region Properties

    public bool Failed
    {
        get
        {
            bool result = false;
            customData.get(f.S.A.jn(-1639516388), out result);
            return result;
        }

        set
        {
            customData.set(f.S.A.jn(-1639516388), value);
        }
    }

    public string TargetId
    {
        get
        {
            string result = string.Empty;
            customData.get(f.S.A.jn(-1639516415), out result);
            return result;
        }

        set
        {
            customData.set(f.S.A.jn(-1639516415), value);
        }
    }

    /// <summary>
    /// Vector2.zero means no spot has been chosen yet; OnUpdate uses it to decide between choosing
    /// a spot and spawning the creature.
    /// </summary>
    public Vector2 Location
    {
        get
        {
            Vector2 result = Vector2.zero;
            customData.get(f.S.A.jn(-1639516187), out result);
            return result;
        }

        set
        {
            customData.set(f.S.A.jn(-1639516187), value);
        }
    }

    /// <summary>
    /// Adds timeLeft to midnight today and formats it as a clock, so 600 seconds becomes 00:10:00
    /// before formatting.
    /// </summary>
    public string Time
    {
        get
        {
            TimeSpan span = TimeSpan.FromSeconds(timeLeft);
            DateTime time = DateTime.Today.Add(span);
            return time.ToString(f.S.A.jn(-1639516557));
        }
    }

    #endregion Properties

    #region Event Overrides

    public override void OnAdded(Quest quest)
    {
        string targetId = string.Empty;
        quest.data.customData.getString(f.S.A.jn(-1639516304), out targetId, string.Empty);
        this.TargetId = targetId;

        // cData is kept in a field because CheckPosition and CheckCleared size their tile boxes
        // from it.
        this.cData = EGame.i.getDatabase().getTangible<CreatureData>(this.TargetId);
        if (this.cData == null)
        {
            Debug.Log(f.S.A.jn(-1639516319));
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        this.targetName = this.cData.name;
        // A creature with an empty name is shown by its raw id instead.
        if (this.targetName == string.Empty)
        {
            this.targetName = this.TargetId;
        }

        if (gc.net.IsClient)
        {
            return;
        }

        quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516231), this.targetName), false);

        random = new System.Random();
    }

    public override void OnLoaded(Quest quest)
    {
        this.cData = EGame.i.getDatabase().getTangible<CreatureData>(this.TargetId);
        if (this.cData == null)
        {
            Debug.Log(f.S.A.jn(-1639516319));
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        this.targetName = this.cData.name;
        if (gc.net.IsClient)
        {
            return;
        }

        quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516231), this.targetName), false);

        // After a reload only failure is applied again; completion here comes from the localState
        // sequence instead.
        if (Failed)
            quest.SetState(QuestState.Failed);

        random = new System.Random();
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
    {
        if (quest.State != QuestState.Active) return;

        switch (evt)
        {
            case QuestGameEvent.ActivatedEntity:
                Entity entity = (Entity)parameter;
                if (entity.entityTypeID == EntityType.Creature)
                {
                    Creature creature = (Creature)entity;
                    if (creature.data.guid == this.TargetId)
                    {
                        // The position plus half the size gives the point that CheckCleared
                        // centres its box on.
                        Vector2 pos = creature.pos + creature.size/2;

                        // Activation starts the sequence only once no natural tiles remain around
                        // the creature; otherwise the creature speaks a line and nothing changes.
                        // localState moves only from 0, so activating again mid-sequence does not
                        // restart it.
                        if (this.CheckCleared(pos, quest.owner.EOSWorld))
                        {
                            if (localState == 0)
                                localState = 1;
                        }
                        else
                        {
                            creature.Chat.Speak(f.S.A.jn(-1639516768));
                        }

                    }

                }
                break;
        }
    }

    public override void OnUpdate(Quest quest)
    {
        base.OnUpdate(quest);

        if (gc.net.IsClient)
        {
            return;
        }

        if (quest.State == QuestState.Complete ||
            quest.State == QuestState.Failed)
            return;

        if (updateTimer.expired())
        {
            // spawn
            if (this.spawnedCreature == null)
            {
                // With no spot yet, the owner's position is offset by RandomExtensions.Direction
                // scaled by a distance from RandomExtensions.Range over 200 to 400. If
                // CheckPosition rejects the point, the next tick tries again, and the creature
                // itself spawns in the else branch on a later tick.
                if (this.Location == Vector2.zero)
                {
                    Vector2 target = quest.owner.pos + RandomExtensions.Direction(random) * (float)RandomExtensions.Range(random, 200, 400);
                    if (this.CheckPosition(target, quest.owner.EOSWorld))
                    {
                        this.Location = target;
                    }

                }
                else
                {
                    // we were already created, but lost
                    cData = EGame.i.getDatabase().getTangible<CreatureData>(this.TargetId);
                    if (cData != null)
                    {
                        this.targetName = this.cData.name;
                        // The creature is created at the stored Location with allowAutoCleanup
                        // cleared; this class removes it through kill() on completion or abort.
                        Creature c = EGame.i.getCreatureFactory().Create(cData, quest.owner.currentWorld, Location.x, Location.y, false);
                        if (c != null)
                        {
                            this.spawnedCreature = c;
                            this.spawnedCreature.allowAutoCleanup = false;
                            quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516793), this.targetName), false);
                        }
                    }
                }

            }

            // The timer is reset after the spawn attempt, so one spawn step happens per expiry.
            updateTimer.reset();

            timeLeft--;

            quest.SetGoalInfo(1, f.S.A.jn(-1639516277) + Time, false);

            if (spawnedCreature != null)
            {
                if (Vector2.Distance(quest.owner.pos, spawnedCreature.pos) < 25)
                {
                    quest.SetGoalInfo(2, f.S.A.jn(-1639516679) + targetName + f.S.A.jn(-1639516692), false);
                }
                else
                {
                    string dirDesc = string.Empty;
                    // A larger owner y than the creature's picks the first word; ties fall to the
                    // else branch, and the same holds for x below.
                    if (quest.owner.pos.y > spawnedCreature.pos.y)
                        dirDesc += f.S.A.jn(-1639516478);
                    else
                        dirDesc += f.S.A.jn(-1639516449);

                    if (quest.owner.pos.x > spawnedCreature.pos.x)
                        dirDesc += f.S.A.jn(-1639516469);
                    else
                        dirDesc += f.S.A.jn(-1639516357);

                    quest.SetGoalInfo(2, f.S.A.jn(-1639516376) + dirDesc, false);
                }

                if (localState > 0)
                {
                    quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516793), this.targetName), true);
                    localState++;
                    if (localState == 4)
                    {
                        spawnedCreature.currentAnim = spawnedCreature.anims[f.S.A.jn(-1639516707)];

                        // give the reward
                        NestedLootTableData loot = EGame.i.getDatabase().getTangible<NestedLootTableData>(quest.data.GetCustomString(f.S.A.jn(-1639516736)));
                        // The loot table id comes from the quest definition; a missing table skips
                        // the reward but does not stop the sequence.
                        if (loot != null)
                        {
                            Vector2 pos = spawnedCreature.pos + spawnedCreature.size / 2;
                            var reward = loot.getLoot(20, 0f);
                            quest.owner.Container.AddRewards(reward);
                        }
                    }

                    // Value 7 ends the hunt: the creature is killed, and the quest completes and
                    // is flagged for removal.
                    if (localState > 6)
                    {
                        spawnedCreature.kill();
                        quest.SetState(QuestState.Complete);
                        quest.markToRemove = true;
                    }
                }
            }

            // When the countdown reaches zero the quest fails and is flagged for removal.
            if (timeLeft <= 0)
            {
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
            }
        }
    }

    /// <summary>
    /// Kills the spawned creature if one exists, because allowAutoCleanup was cleared on it.
    /// </summary>
    public override void OnAbort(Quest quest)
    {
        if (this.spawnedCreature != null)
        {
            this.spawnedCreature.kill();
        }
    }

    #endregion Event Overrides

    /// <summary>
    /// Accepts a spawn point only if every foreground tile in a box of twice the creature's size
    /// each way is natural. With size 2 by 3 at (100, 50), x runs from 96 to 104 and y from 44 to
    /// 56, the +1 making the exclusive max reach those values.
    /// </summary>
    private bool CheckPosition(Vector2 center, EdgeDynamicWorld world)
    {
        // Without creature data there is no size to test, so the point is rejected.
        if (this.cData == null)
            return false;

        Point min = new Point((int)(center.x - cData.size.x*2), (int)(center.y - cData.size.y*2));
        Point max = new Point((int)(center.x + cData.size.x*2+1), (int)(center.y + cData.size.y*2+1));
        for (int x = min.x; x < max.x; ++x)
        {
            for (int y = min.y; y < max.y; ++y)
            {
                if (!TileRules.IsNatural(world.GetForeground(x, y)))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The reverse test on a smaller box: it returns true only when no natural foreground tile
    /// remains within one creature size of the centre. The max has no +1, so with size 2 at x 100
    /// the columns checked are 98 to 101.
    /// </summary>
    private bool CheckCleared(Vector2 center, EdgeDynamicWorld world)
    {
        if (this.cData == null)
            return false;

        Point min = new Point((int)(center.x - cData.size.x), (int)(center.y - cData.size.y));
        Point max = new Point((int)(center.x + cData.size.x), (int)(center.y + cData.size.y));
        for (int x = min.x; x < max.x; ++x)
        for (int y = min.y; y < max.y; ++y)
        {
            if (TileRules.IsNatural(world.GetForeground(x, y)))
                return false;
        }

        return true;
    }
}
