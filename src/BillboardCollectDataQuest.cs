/*
 * Runs a quest that completes when the owner gains enough science XP before a 600-second countdown
 * ends. ScienceXP events add their amount to Collected, which is kept in customData. Once
 * Collected reaches required, the quest completes. On the server, OnUpdate tries to pick a
 * Location 200 to 400 units from the owner and counts the deadline down. It then shows either
 * progress, when the owner is within 50 units, or a direction hint. XP counts wherever the owner
 * is.
 */
using UnityEngine;
using System;
using System.Reflection;
using ItemUserFactoryKey = ItemFactoryKey<ItemUser>;
using CreatureFactoryKey = EoSFactoryKey<Creature, CreatureData>;
using WorldFactoryKey = EoSFactoryKey<EdgeDynamicWorld, DynamicWorldData>;

[FactoryAttribute("Quests", "BillboardCollectDataQuest")]
public class BillboardCollectDataQuest : QuestScript
{


	System.Random random;
	/// <summary>
	/// 1000 holds until the server's OnAdded or OnLoaded replaces it with the "Required" custom
	/// int.
	/// </summary>
	int required = 1000;

	float timeLeft = 600f;
	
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
	
	/// <summary>
	/// Kept in customData; zero means no location has been chosen yet, and OnUpdate keeps searching
	/// while it is zero.
	/// </summary>
	public Vector2 Location
	{
		set
		{
			customData.set("Location", value);
		}
		get
		{
			Vector2 v = Vector2.zero;
			customData.get<Vector2>("Location", out v);
			return v;
		}
	}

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

	public string Time
	{
		get
		{
			TimeSpan t = System.TimeSpan.FromSeconds(timeLeft);
			DateTime d = System.DateTime.Today.Add(t);
			return d.ToString("HH:mm:ss");
		}
	}
	
	Timer updateTimer = new Timer(1.0);
	
	public override void OnAdded(Quest quest)
	{
		if(gc.net.IsClient)
		{
			return;
		}
		quest.SetGoalInfo(0, "Research Missing Data", false);
		random = new System.Random();
		required = quest.data.GetCustomInt("Required");
	}
	
	public override void OnLoaded(Quest quest)
	{
		if(gc.net.IsClient)
			return;

		quest.SetGoalInfo(0, "Research Missing Data", false);
		if(Failed)
		{
			quest.SetState(QuestState.Failed);
		}
		random = new System.Random();
		required = quest.data.GetCustomInt("Required");
	}
	
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if(quest.State != QuestState.Active)
		{
			return;
		}
		
		switch(evt)
		{
		case QuestGameEvent.ScienceXP:
			// The parameter is unboxed as an int, and the amount is added whatever the owner's
			// position.
			int amount = (int)parameter;
			
			Collected += amount;
			// With required 500 and Collected 480, an event of 30 gives 510, which writes the
			// final progress line and completes the quest.
			if(Collected >= required)
			{
				quest.SetGoalInfo(0, string.Format("Data Collected {0}/{1}", Collected, required), true);
				quest.SetState(QuestState.Complete);
			}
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
		
		if(updateTimer.expired())
		{
			
			if(Location == Vector2.zero)
			{
				Vector2 spot = quest.owner.pos + random.Direction() * (random.Range(200, 400));
				if(CheckPosition(spot, quest.owner.EOSWorld))
				{
					Location = spot;
				}
			}
		}
		// This check sees the same expiry as the one above because reset comes only here, so the
		// location search runs once per tick.
		if(updateTimer.expired())
		{
			updateTimer.reset();
			timeLeft--;
			quest.SetGoalInfo(1, "Time Remaining: " + Time, false);
		}
		if(Location != Vector2.zero)
		{
			// Within 50 units the goal shows progress with its done flag set, whatever Collected
			// is.
			if(Vector2.Distance(quest.owner.pos, Location) < 50)
			{
				quest.SetGoalInfo(0, string.Format("Data Collected {0}/{1}", Collected, required), true);
			}
			else
			{
				string s = "-";
				if(quest.owner.pos.y > Location.y)
				{
					s = "+";
				}
				if(quest.owner.pos.x > Location.x)
				{
					s += "<--";
				}
				else
				{
					s += "-->";
				}
				quest.SetGoalInfo(0, "Data Location " + s, false);
			}
		}
		// Checked on every OnUpdate, not only when the timer expires.
		if(timeLeft <= 0)
		{
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
		}
	}
	bool CheckPosition(Vector2 center, EdgeDynamicWorld world)
	{
		
		Point st = new Point((int)(center.x), (int)(center.y));
		Point lt = new Point((int)(center.x), (int)(center.y));
		for(int i = st.x; i < lt.x; i++)
		{
			for(int j = st.y; j < lt.y; j++)
			{
				if(!TileRules.IsNatural(world.GetForeground(i, j)))
				{
					return false;
				}
			}
		}
		return true;
	}
	
}
