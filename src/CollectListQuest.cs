/*
 * Runs a quest whose goals are item counts, comparing each goal with the owner's inventory and
 * showing one goal line per item. A countdown line is added when TimeLimit is read successfully.
 * Per-goal data sits in parallel arrays indexed by goal. The host ticks the countdown and fails
 * the quest at zero, and CheckComplete completes it once every count is met.
 */
using UnityEngine;
using System;
using LitJson;


[Factory("Quests", "CollectListQuest")]
public class CollectListQuest: QuestScript
{
	private int[] required;
	private int[] completed;
	private string[] itemNames;
	private string[] itemGUIDs;
	/// <summary>
	/// Seconds remaining, or -1 when untimed. UpdateGoals tests &gt; -1 to decide whether slot 0
	/// holds the timer line.
	/// </summary>
	private float timeLeft = -1f;
	private Timer updateTimer = new Timer(1f);

	/// <summary>
	/// CheckComplete completes the quest only after this timer has expired. Until then it shows a
	/// Completed! line, and OnUpdate retries once the timer expires.
	/// </summary>
	private Timer completeDelay = new Timer(5);

	private System.Random random = new System.Random();

    public string Time
    {
        get
        {
            // Formats timeLeft as minutes and seconds, so 75 becomes "01:15".
            TimeSpan time = TimeSpan.FromSeconds(timeLeft);
            DateTime dateTime = DateTime.Today.Add(time);
            return dateTime.ToString("mm:ss");
        }
    }

    public bool Failed
    {
        get
        {
            bool value = false;
            this.customData.get<bool>("Failed", out value);
            return value;
        }
        set
        {
            this.customData.set("Failed", value);
        }
    }


	public override void OnAdded(Quest quest)
	{
		this.GoalSetup(quest);
	}

	public override void OnLoaded(Quest quest)
	{
		GoalSetup(quest);
        if (gc.net.IsClient) return;
        if (Failed)
        {
			quest.SetState(QuestState.Failed);
            return;
		}
		GoalSetup(quest);
	}

	/// <summary>
	/// On each received item, recounts every goal. A goal matching the item takes the item's own
	/// Charges, any other takes the inventory total, and each is capped at its required count, so 7
	/// held against 5 shows 5 / 5.
	/// </summary>
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if (quest.State != QuestState.Active) return;
		switch (evt)
		{
			case QuestGameEvent.ReceivedItem:
				Item item = (Item)parameter;
				if (item == null || item.getTangibleData() == null)
					return;
				int i;
				for (i = 0; i < itemGUIDs.Length; i++)
				{
					if(item.TangibleGUID == itemGUIDs[i])
					{
						completed[i]= item.Charges;
					}
					else
					{
						completed[i] = quest.owner.Container.inventory.getTotal(itemGUIDs[i]);
					}
					if(completed[i] > required[i])
					{
						completed[i] = required[i];
					}
				}
				this.UpdateGoals(quest);
				break;
		}
	}

	public override void OnUpdate(Quest quest)
	{
        if (gc.net.IsClient) return;
        if (quest.State == QuestState.Complete || quest.State == QuestState.Failed) return;
		// Skipped when untimed, since timeLeft is -1. Each one-second tick removes a second and
		// refreshes the lines. At zero the quest fails and is marked for removal.
		if (updateTimer.expired() && timeLeft > 0f)
		{
			updateTimer.reset();
			timeLeft -= 1f;
			this.UpdateGoals(quest);
			if (timeLeft <= 0f)
			{
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}
		// Runs once when the delay ends, then pauses the timer so this block does not repeat.
		if (this.completeDelay.expired() && !this.completeDelay.isPaused())
		{
            this.UpdateGoals(quest);
            this.CheckComplete(quest);
			this.completeDelay.pause();
		}
		for (int i = 0; i < completed.Length; i++)
		{
			if (completed[i] < required[i])
			{
				return;
			}
		}
		this.CheckComplete(quest);
	}

	private void GoalSetup(Quest quest)
	{
		if (quest.data.goals == null)
		{
			Debug.Log("!Error: missing required item goals in customData");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}
		required = new int[quest.data.goals.Length];
		completed = new int[quest.data.goals.Length];
		itemNames = new string[quest.data.goals.Length];
		itemGUIDs = new string[quest.data.goals.Length];
		int time = 0;
		if (quest.data.customData.getInt("TimeLimit", out time, -1))
		{
			timeLeft = (float)time;
		}
		else
		{
			this.timeLeft = -1f;
			this.updateTimer.set(10000);
		}
		for (int i = 0; i < this.completed.Length; i++)
		{
			Item item = new Item { TangibleGUID = quest.data.goals[i].guid, Charges = 1};
			if (item == null)
			{
				Debug.Log("!Error, could not find required item for a Collect Quest");
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
				return;
			}
			required[i] = quest.data.goals[i].count;
			itemGUIDs[i] = quest.data.goals[i].guid;
			itemNames[i] = item.getTangibleData().name;
			completed[i] = quest.owner.Container.inventory.getTotal(itemGUIDs[i]);
			if (completed[i] > required[i])
			{
				completed[i] = required[i];
			}
		}
        if (gc.net.IsClient) return;
        UpdateGoals(quest);
        CheckComplete(quest);
	}

	private void UpdateGoals(Quest quest)
	{
		int id = 0;
		if (this.timeLeft > -1f)
		{
			quest.SetGoalInfo(id, string.Format("Time: {0}", this.Time), true);
			id++;
		}
		for (int i = 0; i < this.completed.Length; i++)
		{
			quest.SetGoalInfo(id, string.Format("{0} / {1} {2}", this.completed[i], this.required[i], this.itemNames[i]), this.completed[i] >= this.required[i]);
			id++;
		}
	}

	private void CheckComplete(Quest quest)
	{
        if (gc.net.IsClient) return;
        bool flag = true;
		int i = 0;
		while (i < this.completed.Length && flag)
		{
			if (this.completed[i] < this.required[i])
			{
				flag = false;
			}
			i++;
		}
		if (flag)
		{
			if (this.completeDelay.expired())
			{
				this.completeDelay.reset();
				string walkerClass = string.Empty;
				quest.data.customData.getString("EndWalkerClass", out walkerClass, string.Empty);
				// Only with a LinearSpawnScene end walker are the required counts taken out of the
				// inventory.
				if (walkerClass == "LinearSpawnScene")
				{
					for (int j = 0; j < itemGUIDs.Length; j++)
					{
                        Debug.Log("Removed: " + itemGUIDs[j]);
                        quest.owner.Container.inventory.RemoveCharge(itemGUIDs[j], required[j]);
					}
				}
				quest.SetState(QuestState.Complete);
			}
			else
			{
				// Completed! goes in the slot after the last item line. With a timer and two
				// items, slots 0 to 2 are in use, so this is slot 3.
				int index = this.completed.Length;
				if (this.timeLeft > -1f)
				{
					index++;
				}
				quest.SetGoalInfo(index, "Completed!", false);
			}
		}
	}
}
