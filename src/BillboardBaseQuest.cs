/*
 * Runs a quest in which the owner must place given placeables at a chosen spot before a countdown
 * ends. GoalSetup fills parallel arrays from the quest's goals (GUID, required count, display
 * name) and reads "TimeLimit". Once per timer expiry on the server, OnUpdate counts the deadline
 * down and calls UpdateGoals. UpdateGoals first tries random spots until CheckPosition accepts
 * one; after that it shows either a direction hint or per-item progress. PlacedPlaceable events
 * near Location add to the matching counts, and CheckComplete sets Complete once every count
 * reaches its requirement. On the server, a loaded quest is failed and removed at once.
 */
using UnityEngine;
using System;
using ItemUserFactoryKey = ItemFactoryKey<ItemUser>;
using CreatureFactoryKey = EoSFactoryKey<Creature, CreatureData>;
using WorldFactoryKey = EoSFactoryKey<EdgeDynamicWorld, DynamicWorldData>;

[FactoryAttribute("Quests", "BillboardBaseQuest")]
public class BillboardBaseQuest : QuestScript
{
	/// <summary>
	/// -100 is the "no deadline" sentinel: while it holds, OnUpdate skips the countdown and
	/// UpdateGoals skips the deadline line. GoalSetup replaces it with TimeLimit.
	/// </summary>
	float timeLeft = -100;

	public Vector2 Location = Vector2.zero;

	int[] required;
	int[] completed;
	/// <summary>
	/// Adds timeLeft seconds to midnight and prints the clock time, so 900 shows as "00:15:00".
	/// Because HH is the hour of day, 24 hours or more wraps around.
	/// </summary>
	public string Time
	{
		get
		{
			TimeSpan t = System.TimeSpan.FromSeconds(timeLeft);
			DateTime d = System.DateTime.Today.Add(t);
			return d.ToString("HH:mm:ss");
		}
	}

	string[] itemNames;
	string[] itemGUIDs;

	/// <summary>
	/// Each expiry takes one from timeLeft, so timeLeft counts expiries rather than real time
	/// measured here.
	/// </summary>
	Timer updateTimer = new Timer(1d);
	System.Random random = new System.Random();

	public override void OnAdded(Quest quest)
	{
		GoalSetup(quest);
	}

	public override void OnLoaded(Quest quest)
	{
		if(gc.net.IsClient)
		{
			return;
		}
	
		quest.SetState(QuestState.Failed);
		quest.markToRemove = true;
	}



	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if(quest.State != QuestState.Active)
		{
			return;
		}



		switch(evt)
		{
		case QuestGameEvent.PlacedPlaceable:
			// A placement only counts within 40 units of Location. While Location is still zero,
			// this measures the distance to the origin.
			if(Vector2.Distance(quest.owner.pos, Location) > 40)
			{
				break;
			}

			Placeable forgeTool = parameter as Placeable;
			if(forgeTool == null)
			{
				break;
			}

			// If the same GUID appears in several goals, one placement raises each of them.
			for(int i = 0; i < itemGUIDs.Length; i++)
			{
				if(forgeTool.data.guid == itemGUIDs[i])
				{
					completed[i]++;
				}
			}
			UpdateGoals(quest);
			CheckComplete(quest);
			break;
		}
	}

	public override void OnUpdate(Quest quest)
	{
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
			updateTimer.reset();
			UpdateGoals(quest);
			if(timeLeft != -100)
			{
				timeLeft--;

				if(timeLeft <= 0)
				{
					quest.SetState(QuestState.Failed);
					quest.markToRemove = true;
				}
			}
		}

		// Leaves early unless every goal is met, so CheckComplete, which checks the same thing,
		// only runs when it will succeed.
		for(int i = 0; i < completed.Length; i++)
		{
			if(completed[i] < required[i])
			{
				return;
			}
		}
		CheckComplete(quest);
	}


	/// <summary>
	/// Null goals fail the quest. An empty goals array gives zero-length arrays, so CheckComplete
	/// finds nothing unmet and completes the quest at once on the server.
	/// </summary>
	void GoalSetup(Quest quest)
	{
		if(quest.data.goals == null)
		{
			Debug.Log("No Goals in this quest.");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}

		required = new int[quest.data.goals.Length];
		completed = new int[quest.data.goals.Length];
		itemNames = new string[quest.data.goals.Length];
		itemGUIDs = new string[quest.data.goals.Length];

		//get timelimit
		int intTime = 0;
		// Uses 900 when the key is missing, which shows as "00:15:00".
		quest.data.customData.getInt("TimeLimit", out intTime, 900);
		timeLeft = intTime;


		for(int i = 0; i < completed.Length; i++)
		{
			// An unknown GUID fails the quest and stops the loop, leaving the later array slots
			// unset.
			PlaceableData data = EGame.i.getDatabase().getTangible<PlaceableData>(quest.data.goals[i].guid);
			if(data == null)
			{
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
				return;
			}

			required[i] = quest.data.goals[i].count;
			itemGUIDs[i] = quest.data.goals[i].guid;

			itemNames[i] = data.name;
			completed[i] = 0;
			if(completed[i] > required[i])
			{
				completed[i] = required[i];
			}
		}
		// Only the server writes goal text and decides completion.
		if(gc.net.IsClient)
		{
			return;
		}

		UpdateGoals(quest);
		CheckComplete(quest);
	}

	void UpdateGoals(Quest quest)
	{
		// j is the next goal slot. The deadline line takes slot 0 when there is one, which shifts
		// the other lines down.
		int j = 0;
		if(Location == Vector2.zero)
		{
			if(timeLeft != -100)
			{
				quest.SetGoalInfo(j++, string.Format("Deadline: {0}", Time), true);
			}
			quest.SetGoalInfo(j++, "Searching", false);

			// Makes one candidate per call, in a random direction and 200 to 400 units from the
			// owner. The search therefore repeats on each expiry until CheckPosition accepts a
			// spot.
			Vector2 spot = quest.owner.pos + random.Direction() * (random.Range(200, 400));
			if(CheckPosition(spot, quest.owner.EOSWorld))
			{
				Location = spot;
			}
		}
		else
		{
			//Get Time
			if(timeLeft != -100)
			{
				quest.SetGoalInfo(j++, string.Format("Deadline: {0}", Time), true);
			}

			// Item lines show only within 25 units, but placements count up to 40 units away.
			// Between those distances a placement counts while the direction hint is still shown.
			if(Vector2.Distance(quest.owner.pos, Location) < 25)
			{
				for(int i = 0; i < completed.Length; i++)
				{
					quest.SetGoalInfo(j++, string.Format("Item {0}/{1}: {2}", completed[i], required[i], itemNames[i]), completed[i] >= required[i]);

				}
			}
			else
			{
				// "+" means the owner's y is greater than Location's, and "<--" means the owner's
				// x is greater. An owner at (10,50) with Location (30,20) gets "+-->".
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
				quest.SetGoalInfo(j++, "Location " + s, false);

				// Starts at 1 because the Location line took the first item slot. It blanks the
				// remaining slots so item lines left over from the near view are cleared.
				for(int i = 1; i < completed.Length; i++)
				{
					quest.SetGoalInfo(j++, string.Empty, false);
				}
			}
			
		}
	}


	void CheckComplete(Quest quest)
	{
		if(gc.net.IsClient)
		{
			return;
		}
		bool complete = true;
		for(int i = 0 ; i < completed.Length && complete; i++)
		{
			if(completed[i] < required[i])
			{
				complete = false;
			}
		}
		if(complete)
		{
			quest.SetState(QuestState.Complete);
		}
	}

	/// <summary>
	/// Tests a square around center, truncated to ints. Center (100.5,50.2) gives st (97,47) and lt
	/// (103,53), and the exclusive bounds check x 97..102 and y 47..52. The foreground must be
	/// empty or natural, and the background must be natural.
	/// </summary>
	bool CheckPosition(Vector2 center, EdgeDynamicWorld world)
	{
		Point st = new Point((int)(center.x - 3), (int)(center.y - 3));
		Point lt = new Point((int)(center.x + 3), (int)(center.y + 3));

		if(st.x < 0 || lt.x >= world.width || st.y < 0 || lt.y >= world.height)
		{
			return false;
		}

		for(int i = st.x; i < lt.x; i++)
		{
			for(int j = st.y; j < lt.y; j++)
			{
				if(world.GetForeground(i, j) != default(TerrainType) && !TileRules.IsNatural(world.GetForeground(i, j)))
				{
					return false;
				}
				if(!TileRules.IsNatural(world.GetBackground(i, j)))
					return false;
			}
		}
		return true;
	}
}
