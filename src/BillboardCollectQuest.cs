/*
 * Runs a quest to gain Required more of the item TargetId while in the world named
 * "arkfrontvista", before a 600-second countdown ends. OnAdded records a baseline, StartingValue,
 * as the inventory total plus the charges of matching world items within 40 units. ReceivedItem
 * events set a dirty flag. OnUpdate then recounts the inventory, refreshes the goal and completes
 * the quest once the gain reaches Required. On the server, a loaded quest is failed and removed at
 * once.
 */
using UnityEngine;
using System;
using ItemUserFactoryKey = ItemFactoryKey<ItemUser>;
using CreatureFactoryKey = EoSFactoryKey<Creature, CreatureData>;
using WorldFactoryKey = EoSFactoryKey<EdgeDynamicWorld, DynamicWorldData>;

[FactoryAttribute("Quests", "BillboardCollectQuest")]
public class BillboardCollectQuest : QuestScript
{
	private bool collected = false;
	/// <summary>
	/// Set by each ReceivedItem and cleared in OnUpdate, so the inventory is recounted once per
	/// update rather than once per event.
	/// </summary>
	private bool dirty;
	private string targetName = string.Empty;

	private float timeLeft = 600f;
	private Timer updateTimer = new Timer(1d);
	System.Random random = new System.Random();

	public int Collected
	{
		set
		{
			customData.set("Collected", value);
		}
		get
		{
			int i = 0;
			customData.get<int>("Collected", out i);
			return i;
		}
	}

	public int Required
	{
		get
		{
			int i = 0;
			customData.get<int>("Required", out i);
			return i;
		}
		set
		{
			customData.set("Required", value);
		}
	}

	public int StartingValue
	{
		get
		{
			int i = 0;
			customData.get<int>("StartingValue", out i);
			return i;
		}
		set
		{
			customData.set("StartingValue", value);
		}
	}

	public bool Failed
	{
		get
		{
			bool b = false;
			customData.get<bool>("Failed", out b);
			return b;
		}
		set
		{
			customData.set("Failed", value);
		}
	}

	public string TargetId
	{
		get
		{
			string s = string.Empty;
			customData.get<string>("TargetId", out s);
			return s;
		}
		set
		{
			customData.set("TargetId", value);
		}
	}

	public string Time
	{
		get
		{
			TimeSpan t = System.TimeSpan.FromSeconds(timeLeft);
			DateTime d = System.DateTime.Today.Add(t);
			return d.ToString("HH:mm:ss");
		}
	}

	public override void OnAdded(Quest quest)
	{
		string tempId = string.Empty;
		quest.data.customData.getString("TargetId", out tempId, string.Empty);
		TargetId = tempId;

		// Defaults to 1 when the quest data has no "Required".
		int tempReq = 1;
		quest.data.customData.getInt("Required", out tempReq, 1);
		Required = tempReq;

		if(gc.net.IsClient)
		{
			return;
		}


		// This Item exists only to look up the target's tangible data for its name.
		Item i = new Item{
			TangibleGUID = TargetId,
			Charges = 1
		};

		if(i != null)
		{
			targetName = i.getTangibleData().name;
		}


		// Collected holds the inventory total; progress is that total minus StartingValue.
		Collected = quest.owner.Container.inventory.getTotal(TargetId);
		StartingValue = quest.owner.Container.inventory.getTotal(TargetId);

		int totalWeaponsNearby = 0;
		Entity[] entities = new Entity[50];
		// The ref array receives the entities in range, and the loop below stops at the first null
		// slot.
		quest.owner.currentWorld.getEntitiesInRange(quest.owner.pos, 40, null, ref entities);
		for(int j = 0; j < entities.Length; j++)
		{
			if(entities[j] == null)
			{
				break;
			}
			if(entities[j].entityTypeID == EntityType.WorldItem)
			{
				WorldItem it = (WorldItem)entities[j];
				if(it.item.TangibleGUID == TargetId)
				{
					totalWeaponsNearby += it.item.Charges;
				}
			}
		}
		// Counting nearby items means that picking them up does not count as progress. With 3 in
		// the inventory, 2 nearby charges and Required 5, the baseline is 5, the goal reads "Item
		// 3/10", and the quest completes when the inventory reaches 10.
		StartingValue += totalWeaponsNearby;

		quest.SetGoalInfo(0, string.Format("Item {0}/{1}: {2}", Collected, StartingValue + Required, targetName), false);

	}
	
	public override void OnLoaded(Quest quest)
	{

		if(gc.net.IsClient)
			return;

		quest.SetState(QuestState.Failed);
		quest.markToRemove = true;
		return;
	}
	
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if(quest.State != QuestState.Active)
		{
			return;
		}

		if(collected)
		{
			return;
		}
		
		switch(evt)
		{
			
		case QuestGameEvent.ReceivedItem:
			dirty = true;
			
			break;
		}
	}
	
	public override void OnUpdate(Quest quest)
	{
		base.OnUpdate(quest);
		if(gc.net.IsClient)
		{
			return;
		}
		if(quest.State == QuestState.Complete || quest.State == QuestState.Failed)
		{
			return;
		}
		
		// Outside that world nothing advances, not even the countdown, and dirty stays set until
		// the owner enters it.
		if(quest.owner.currentWorld == null || quest.owner.currentWorld.name != "arkfrontvista")
		{
			return;
		}
		if(dirty)
		{
			
			dirty = false;
			Collected = quest.owner.Container.inventory.getTotal(TargetId);
			// The done flag and the completion test use the same gain, Collected - StartingValue.
			quest.SetGoalInfo(0, string.Format("Item {0}/{1}: {2}", Collected, StartingValue + Required, targetName), (Collected - StartingValue >= Required));
			if(Collected - StartingValue >= Required)
			{
				quest.SetState(QuestState.Complete);
				return;
			}
			
		}
		
		// Each expiry takes a second off, and the quest fails at zero.
		if(updateTimer.expired())
		{
			
			updateTimer.reset();
			timeLeft--;
			
			quest.SetGoalInfo(1, "Time Remaining: " + Time, false);
			
			if(timeLeft <= 0)
			{
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}
	}
}
