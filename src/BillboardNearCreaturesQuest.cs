/*
 * Runs a timed quest that completes when enough creatures of the target kind are near the quest
 * owner at the same moment. OnAdded copies the target id and required count into customData, and
 * OnLoaded looks the creature up again and rechecks the quest state. OnUpdate does the work where
 * gc.net.IsClient is false: on each timer expiry it ticks the countdown and fails the quest at
 * zero. Otherwise it recounts the matching creatures around the owner, so foundNear drops again
 * when creatures leave range.
 */
using UnityEngine;
using System;

[Factory("Quests", "BillboardNearCreaturesQuest")]
public class BillboardNearCreaturesQuest : QuestScript
{
    /// <summary>
    /// Count from the latest scan. It is not stored in customData, so after a reload it is 0 until
    /// the next tick rescans.
    /// </summary>
    public int foundNear = 0;

    int lastKilled = 0;
    string targetName = string.Empty;

    /// <summary>
    /// Seconds remaining, one less per timer expiry; there is no kill bonus in this quest.
    /// </summary>
    float timeLeft = 600;
    Timer updateTimer = new Timer(1);
    System.Random random = new System.Random();

    #region Properties

    /// <summary>
    /// Stored in customData so that OnLoaded and every scan can compare foundNear with it.
    /// </summary>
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

        int required = 1;
        quest.data.customData.getInt(f.S.A.jn(-1639517003), out required, 1);
        this.Required = required;

        // An id with no CreatureData in the database fails the quest at once and flags it for
        // removal.
        CreatureData data = EGame.i.getDatabase().getTangible<CreatureData>(this.TargetId);
        if (data == null)
        {
            Debug.Log(f.S.A.jn(-1639516319));
            quest.SetState(QuestState.Failed);
            quest.markToRemove = true;
            return;
        }

        this.targetName = data.name;
        if (this.targetName == string.Empty)
        {
            this.targetName = this.TargetId;
        }

        if (gc.net.IsClient)
        {
            return;
        }

        quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516884), this.foundNear, this.Required, targetName), false);
        quest.SetGoalInfo(1, string.Format(f.S.A.jn(-1639516920), Required), false);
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

        quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516857), this.foundNear, this.Required, targetName), false);
        quest.SetGoalInfo(1, string.Format(f.S.A.jn(-1639516920), Required), false);

        // The state is applied again after a reload; Failed is checked last, so it overrides
        // completion.
        if (foundNear >= Required)
            quest.SetState(QuestState.Complete);

        if (Failed)
            quest.SetState(QuestState.Failed);
    }

    /// <summary>
    /// Only creatures whose data guid equals TargetId are marked, and only while the quest is
    /// active.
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
            updateTimer.reset();

            timeLeft--;
            quest.SetGoalInfo(2, f.S.A.jn(-1639516277) + Time, false);
            if (timeLeft <= 0)
            {
                quest.SetState(QuestState.Failed);
                quest.markToRemove = true;
            }
            else
            {
                // The count is reset before scanning so that it reflects only the creatures in
                // range on this tick.
                foundNear = 0;
                Entity[] list = new Entity[25];
                // Fills the 25-slot buffer with entities within radius 20 of the owner's position.
                quest.owner.currentWorld.getEntitiesInRange(quest.owner.pos, 20, null, ref list);

                for (int i = 0; i < list.Length; ++i)
                {
                    Entity entity = list[i];
                    // The first empty slot is taken as the end of the results.
                    if (entity == null)
                        break;
                    if (entity.entityTypeID != EntityType.Creature)
                        continue;

                    Creature c = (Creature)entity;
                    if (c.data.guid == TargetId)
                    {
                        ++foundNear;
                    }
                }

                // The last argument marks both goal lines as met once foundNear reaches Required;
                // for example, with Required 3, a scan that finds three matches ticks both lines
                // and completes the quest.
                quest.SetGoalInfo(0, string.Format(f.S.A.jn(-1639516857), this.foundNear, this.Required, targetName), foundNear >= Required);
                quest.SetGoalInfo(1, string.Format(f.S.A.jn(-1639516920), Required), foundNear >= Required);
                if (foundNear >= Required)
                    quest.SetState(QuestState.Complete);
            }
        }
    }

    #endregion Event Overrides
}
