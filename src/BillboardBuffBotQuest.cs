/*
 * Runs a quest to deal with one creature type, identified by TargetId, before a 600-second
 * countdown ends. OnAdded copies TargetId from the quest data into the script's customData and
 * looks up the creature data. OnLoaded looks it up again and reapplies the Failed flag. On the
 * server, OnUpdate spawns the target near the owner, keeps it from auto cleanup and counts down.
 * It also writes the time and direction goals and turns the creature's hate onto the owner when
 * the owner is close. Completion comes from an ActivatedEntity event on a matching creature, and
 * OnAbort hands the spawned creature back to auto cleanup.
 */
using UnityEngine;
using System;
using System.IO;
using ItemUserFactoryKey = ItemFactoryKey<ItemUser>;
using CreatureFactoryKey = EoSFactoryKey<Creature, CreatureData>;
using WorldFactoryKey = EoSFactoryKey<EdgeDynamicWorld, DynamicWorldData>;

[FactoryAttribute("Quests", "BillboardBuffBotQuest")]
public class BillboardBuffBotQuest : QuestScript
{
	/// <summary>
	/// Seconds left, reduced by one on each timer expiry; the quest fails at zero or below.
	/// </summary>
	float timeLeft = 600f;
	private int lastKilled;
	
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

	CreatureData cData;
	Creature spawnedCreature;
	
	string targetName = string.Empty;
	
	Timer updateTimer = new Timer(1d);	
	System.Random random;

	public override void OnAdded(Quest quest)
	{
		string tempId = string.Empty;
		quest.data.customData.getString("TargetId", out tempId, string.Empty);
		TargetId = tempId;
		
		// An unknown creature GUID fails and removes the quest before any goal text is written.
		cData = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
		if(cData == null)
		{
			Debug.Log("Fail");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}
		targetName = cData.name;
		// Uses the GUID as the display name when the creature data has none.
		if(targetName == string.Empty)
		{
			targetName = TargetId;
		}
		if(gc.net.IsClient)
		{
			return;
		}
		quest.SetGoalInfo(0, string.Format("Kill {0}", targetName), false);
		random = new System.Random();
	}
	
	public override void OnLoaded(Quest quest)
	{
		cData = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
		if(cData == null)
		{
			Debug.Log("Fail");
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			return;
		}
		targetName = cData.name;

		if(gc.net.IsClient)
			return;

		
		quest.SetGoalInfo(0, string.Format("Kill {0}", targetName), false);
		if(Failed)
		{
			quest.SetState(QuestState.Failed);
		}
		random = new System.Random();

	}
	
	/// <summary>
	/// Marks any creature whose data GUID equals TargetId, but only while the quest is Active.
	/// </summary>
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		if(quest.State != QuestState.Active)
		{
			return false;
		}

		EoSEntity ent = marker as EoSEntity;
		if(ent != null && ent.entityTypeID == EntityType.Creature)
		{
			Creature c = (Creature)ent;
			if(c.data.guid == TargetId)
			{
				return true;
			}
		}
		return false;
	}
	
	public override void OnGameEvent(Quest quest, QuestGameEvent evt, object parameter)
	{
		if(quest.State != QuestState.Active)
		{
			return;
		}
		
		switch(evt)
		{
			
		case QuestGameEvent.ActivatedEntity:
			Entity e = (Entity)parameter;
			
			if(e.entityTypeID == EntityType.Creature)
			{
				
				Creature c = (Creature)e;
				if(c.data.guid == TargetId)
				{
					// Gives the creature back to auto cleanup before completing, undoing the hold
					// set at spawn.
					c.allowAutoCleanup = true;
					quest.SetState(QuestState.Complete);
					
					break;
				}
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
			
			// Retries on each expiry until a spawn succeeds.
			if(spawnedCreature == null)
			{
				cData = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
				if (cData != null)
				{
					targetName = cData.name;
					// The spot lies 100 to 250 units away. GetValidSpawn may move it through ref,
					// and a creature is created only when it returns true.
					Vector2 spot = quest.owner.pos + random.Direction() * (random.Range(100, 250));
					if(quest.owner.EOSWorld.GetValidSpawn(ref spot, cData.size, false) == true)
						spawnedCreature = EGame.i.getCreatureFactory().Create(cData, quest.owner.currentWorld, spot.x, spot.y, false);
					
					if(spawnedCreature != null)
					{
						// Stops the creature being auto-cleaned while the quest runs;
						// ActivatedEntity and OnAbort turn this back on.
						spawnedCreature.allowAutoCleanup = false;
						quest.SetGoalInfo(0, string.Format("Kill {0}", targetName), false);
					}
				}
			}
			updateTimer.reset();
			timeLeft--;
			quest.SetGoalInfo(1, "Time Remaining: " + Time, false);
			if(spawnedCreature != null)
			{		
				// "+" means the owner is above the creature (greater y), and "<--" means the owner
				// is to its right (greater x).
				string s = "-";
				if(quest.owner.pos.y > spawnedCreature.pos.y)
				{
					s = "+";
				}
				if(quest.owner.pos.x > spawnedCreature.pos.x)
				{
					s += "<--";
				}
				else
				{
					s += "-->";
				}
				quest.SetGoalInfo(2, "Location " + s, false);

				BuffBot Boss = (BuffBot)spawnedCreature.script;
				// Adds 5 hate toward the owner only when the boss has no current most-hated target
				// and the owner is within 30 units.
				if(Boss != null && Boss.MostHated == null && Vector2.Distance(quest.owner.pos, spawnedCreature.pos) < 30)
				{
					Boss.AddHate(quest.owner, 5);
				}
			}
			
			
			// With the 600 start and one decrement per expiry, this fires after 600 expiries.
			if(timeLeft <= 0)
			{
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}
	}
	
	public override void OnAbort(Quest quest)
	{
		if(spawnedCreature != null)
		{
			spawnedCreature.allowAutoCleanup = true;
		}
	}
}
