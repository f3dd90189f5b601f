/*
 * Runs a timed kill-count quest against one creature kind. OnAdded copies the target id and
 * required count from the quest definition into this script's customData, and OnLoaded looks the
 * creature up again after a reload. OnGameEvent counts each kill of a creature whose data guid
 * matches TargetId, adds 60 seconds to the clock, and completes the quest when Killed reaches
 * Required. OnUpdate runs only where gc.net.IsClient is false; it ticks the countdown once per
 * timer expiry and fails the quest at zero. Kill progress lives in customData, but timeLeft and
 * targetName are plain fields, so timeLeft starts at 600 in every new instance.
 */
using UnityEngine;
using System;

[Factory("Quests", "BillboardKillQuest")]
public class BillboardKillQuest : QuestScript
{
    int lastKilled;
    string targetName = string.Empty;

    /// <summary>
    /// Seconds remaining: 600 at the start, one less per timer expiry, and 60 more for each
    /// matching kill.
    /// </summary>
    float timeLeft = 600;
    /// <summary>
    /// Paces the countdown in OnUpdate; each expiry takes one from timeLeft.
    /// </summary>
    Timer updateTimer = new Timer(1);
    System.Random random = new System.Random();

    public BillboardKillQuest()
    {
    }

    #region Properties

    /// <summary>
    /// The kill count is kept in customData rather than a field so that OnLoaded can compare it
    /// with Required after a reload.
    /// </summary>
    public int Killed
    {
        get
        {
            int result = 0;
            customData.get(f.S.A.jn(-1639517052), out result);
            return result;
        }

        set
        {
            customData.set(f.S.A.jn(-1639517052), value);
        }
    }

    public int Required
    {
        get
        {
            int result = 0;
            customData.get(f.S.A.jn(-1639517083), out result);
            return result;
        }

        set
        {
            customData.set(f.S.A.jn(-1639517083), value);
        }
    }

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
    /// Adds timeLeft to midnight today and formats the result as a clock, so 600 seconds becomes
    /// the time 00:10:00 before formatting. A span of a day or more wraps the hour display.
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
        // Target id and required count are read from the quest definition and copied into this
        // script's customData, which is what the other callbacks read.
        quest.data.customData.getString(f.S.A.jn(-1639516304), out targetId, string.Empty);
        this.TargetId = targetId;

        // Required falls back to 1 when the definition has no value for it.
        int required = 1;
        quest.data.customData.getInt(f.S.A.jn(-1639517003), out required, 1);
        this.Required = required;

        // An id with no CreatureData in the database makes the quest unplayable, so it is failed
        // and flagged for removal straight away.
        CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(this.TargetId);
        if (data == null)
        {
            Debug.Log(f.S.A.jn(-1639516319));
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        this.targetName = data.name;
        // A creature with an empty name is shown by its raw id instead.
        if (this.targetName == string.Empty)
        {
            this.targetName = this.TargetId;
        }

        // Clients stop here, so goal text is set only where gc.net.IsClient is false.
        if (gc.net.IsClient)
        {
            return;
        }

        quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516875), this.Killed, this.Required, targetName), false);
    }

    public override void OnLoaded(Quest quest)
    {
        CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(this.TargetId);
        if (data == null)
        {
            Debug.Log(f.S.A.jn(-1639516319));
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        this.targetName = data.name;
        if (gc.net.IsClient)
        {
            return;
        }

        quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516875), this.Killed, this.Required, targetName), false);

        // Completion or failure is applied again after a reload; Failed is checked second, so it
        // wins if both hold.
        if (Killed >= Required)
            quest.SetState(QuestState.Complete);

        if (Failed)
            quest.SetState(QuestState.Failed);
    }

    /// <summary>
    /// Only creatures whose data guid equals TargetId are marked, and only while the quest is
    /// active; any other marker returns false.
    /// </summary>
    public override bool OnCheckMarked(Quest quest, IEventMarker marker)
    {
        if (quest.State != QuestState.Active)
            return false;

        EoSEntity entity = marker as EoSEntity;
        if (entity != null && entity.entityTypeID == EntityType.Creature)
        {
            Creature creature = (Creature)entity;
            if (creature.data.guid == this.TargetId)
                return true;
        }

        return false;
    }

    public override void OnGameEvent(Quest quest, QuestGameEvent evt, System.Object parameter)
    {
        // Once the quest has completed or failed, kills neither count nor extend the timer.
        if (quest.State != QuestState.Active) return;

        switch (evt)
        {
            case QuestGameEvent.KilledEntity:
                {
                    Entity entity = (Entity)parameter;
                    if (entity.entityTypeID == EntityType.Creature)
                    {
                        Creature creature = (Creature)entity;
                        if (creature.data.guid == this.TargetId)
                        {
                            // Each matching kill extends the countdown by 60 seconds; for example,
                            // 300 seconds left plus one kill gives 360.
                            this.timeLeft += 60;
                            // The count never goes past Required.
                            if (Killed < Required)
                            {
                                this.Killed++;

                                quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516875), this.Killed, this.Required, targetName), false);
                                if (Killed == Required)
                                {
                                    quest.SetState(QuestState.Complete);

                                    quest.SetGoalInfo(1, f.S.A.jn(-1639516956), false);
                                }
                            }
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

        // A finished quest stops counting down.
        if (quest.State == QuestState.Complete ||
            quest.State == QuestState.Failed)
            return;

        if (updateTimer.expired())
        {
            updateTimer.reset();

            timeLeft--;
            quest.SetGoalInfo(1, f.S.A.jn(-1639516277) + Time, false);

            // When the countdown reaches zero the quest fails and is flagged for removal.
            if (timeLeft <= 0)
            {
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
            }
        }
    }

    #endregion Event Overrides
}
