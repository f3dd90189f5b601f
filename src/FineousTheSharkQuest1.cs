/*
 * Runs a timed kill quest. OnAdded reads a creature id and a count from the quest data into custom
 * data and, on the server, spawns that many creatures near the owner. Kills of matching creatures
 * raise Killed, add a minute to the clock and complete the quest when Killed reaches Required.
 * OnUpdate runs only on the server and only in the named world: it counts the clock down once a
 * second and fails the quest at zero. After a load it instead rebuilds the target name, respawns
 * the creatures and restores state from the stored counts.
 */
using UnityEngine;
using System;
using Jurassic;

[Factory("Quests", "FineousTheSharkQuest1")]
public class FineousTheSharkQuest1 : QuestScript
{
	Timer updateTimer = new Timer(1);
	
	int lastKilled = 0;
	
	/// <summary>
	/// Killed, Required, Failed and TargetId are read from and written to customData on every
	/// access. TargetId uses the key "Target", while the quest data supplies it under "TargetId".
	/// </summary>
	public int Killed{
		set{
			customData.set("Killed", value);
		}
		get{
			int val = 0;
			customData.get("Killed", out val);
			return val;
		}
	}
	
	public int Required{
		set{
			customData.set("Required", value);
		}
		get{
			int val = 0;
			customData.get("Required", out val);
			return val;
		}
	}
	
	public bool Failed{
		set{
			customData.set("Failed", value);
		}
		get{
			bool val = false;
			customData.get("Failed", out val);
			return val;
		}
	}
	
	public string TargetId{
		set{
			customData.set("Target", value);
		}
		get{
			string val = string.Empty;
			customData.get("Target", out val);
			return val;
		}
	}
	
	
	System.Random random = new System.Random();
	
	/// <summary>
	/// Reads Required from the quest's own data. Each spawn spot is a random point 4 units from the
	/// owner; a spot that GetValidSpawn rejects is skipped and not retried, so fewer creatures than
	/// asked for can appear.
	/// </summary>
	public void createCreatures(Quest quest, CreatureData creatureData)
	{
		
		int amount = 0;
		
		Vector2 spawnPos = Vector2.zero;
		
		quest.data.customData.getInt("Required", out amount, 0);
		
		for(int i = 0; i < amount; i++)
		{
			spawnPos = quest.owner.pos + (quest.owner.random.Direction() * 4);
			
			if(quest.owner.EOSWorld.GetValidSpawn(ref spawnPos, creatureData.size, false))
			{
				EGame.i.getCreatureFactory().Create(creatureData, quest.owner.currentWorld, spawnPos.x, spawnPos.y, false);
			}
			
		}
	}
	string targetName = string.Empty;
	
	/// <summary>
	/// Seconds left, starting at 600. It is a plain field, not kept in customData.
	/// </summary>
	float timeLeft = 600f;
	
	public string Time{
		get{
			
			// Adds the seconds to today's midnight to format them as a clock, e.g. 600 gives
			// "00:10:00".
			TimeSpan time = TimeSpan.FromSeconds(timeLeft);
			
			DateTime dt = DateTime.Today.Add(time);
			
			return dt.ToString("HH:mm:ss");
		}
	}
	
	public override void OnAdded(Quest quest)
	{
		
		string s = string.Empty;
		quest.data.customData.getString("TargetId", out s, string.Empty);
		
		TargetId = s;
		
		int i = 1;
		// One creature is required when the data gives no count.
		quest.data.customData.getInt("Required", out i, 1);
		
		Required = i;
		
		CreatureData creatureData = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
		
		// An id with no creature data fails the quest and marks it for removal at once.
		if(creatureData == null)
		{
			Debug.Log("Invalid TargetID");
			
			quest.SetState(QuestState.Failed);
			quest.markToRemove = true;
			
			return;
		}
		
		if(!gc.net.IsClient)
		{
			createCreatures(quest, creatureData);
		}
		
		targetName = creatureData.name;
		if(targetName == string.Empty)
		{
			
			targetName = TargetId;
		}
		
		// Clients stop here, so only the server writes the goal text.
		if(gc.net.IsClient)
		{
			return;
		}
		
		quest.SetGoalInfo(0, string.Format("Destroy {0} / {1} {2}", Killed, Required, targetName), false);
	}
	
	bool reloaded = false;
	
	public override void OnLoaded(Quest quest)
	{
		reloaded = true;
	}
	
	/// <summary>
	/// True only for a creature whose data guid equals the TargetId stored in the quest data; every
	/// other marker gives false.
	/// </summary>
	public override bool OnCheckMarked(Quest quest, IEventMarker marker)
	{
		
		string s = string.Empty;
		quest.data.customData.getString("TargetId", out s, string.Empty);
		
		EoSEntity entity = marker as EoSEntity;
		
		if(entity != null)
		{
			if(entity.entityTypeID == EntityType.Creature)
			{
				Creature creature = ((Creature)entity);
				
				if(creature == null)
				{
					return false;
				}
				
				if(creature.data.guid == s)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public override void OnGameEvent (Quest quest, QuestGameEvent evt, object parameter)
	{
		
		// Once the quest is not Active, kills no longer change the counts or the clock.
		if(quest.State != QuestState.Active)
			return;
		
		switch (evt)
		{
			case QuestGameEvent.KilledEntity:
			
			Entity entity = (Entity)parameter;
			
			if(entity.entityTypeID == EntityType.Creature)
			{
				Creature creature = (Creature)entity;
				
				if(creature.data.guid == TargetId)
				{
					// Every matching kill adds 60 seconds, even after Killed has reached Required.
					timeLeft += 60;
					
					// With Required 3, the third kill makes Killed 3, which equals Required and
					// completes the quest; the guard keeps Killed from going higher.
					if(Killed < Required)
					{
						
						Killed++;
						
						quest.SetGoalInfo(0, string.Format("Destroy {0} / {1} {2}", Killed, Required, targetName), false);
						
						if(Killed == Required)
						{
							quest.SetState(QuestState.Complete);
							
							quest.SetGoalInfo(1, "Return to shark.", false);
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
		
		//Client doesn't need to compute all this. The various network syncing methods should keep it up to date.
		if(gc.net.IsClient)
		{
			return;
		}
		
		//Once a Quest ends, stop it's timer..
		if(quest.State == QuestState.Complete || quest.State == QuestState.Failed)
		{
			return;
		}
		
		//All my enemies are in the woods.
		if(quest.owner.currentWorld == null || quest.owner.currentWorld.name != "world_of_legend")
		{
			return;
		}
		
		
		// OnLoaded sets this flag. The branch runs on the first update after a load and returns,
		// so the countdown skips that tick.
		if(reloaded)
		{
			//This probably won't be used until after 1.0, unless maybe it can be used for something special.
			
			Console.WriteLine("Did you really Reload???");
			
			Debug.Log("Did you really Reload???");
			
			reloaded = false;
			
			//Attempt to Get the Target Creature's data..
			CreatureData creatureData = EGame.i.getDatabase().getTangible<CreatureData>(TargetId);
			
			if(creatureData == null)
			{
				
				Debug.Log("Invalid TargetID");
				
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
				
				return;
			}
			
			targetName = creatureData.name;
			
			if(!gc.net.IsClient)
			{
				
				//Make sure there are the right amount of creatures..
				createCreatures(quest, creatureData);
				
				quest.SetGoalInfo(0, string.Format("Destroy {0} / {1} {2}", Killed, Required, targetName), false);
			
				if(Killed >= Required)
				{
					quest.SetState(QuestState.Complete);
				}
				
				// This check runs after the Complete check, so a stored Failed flag wins.
				if(Failed)
				{
					quest.SetState(QuestState.Failed);
				}
			}
			
			return;
		}
		
		if(updateTimer.expired())
		{
			
			updateTimer.reset();
			
			// One second comes off per timer expiry, e.g. 600 becomes 599 and shows "00:09:59".
			timeLeft -= 1;
			
			quest.SetGoalInfo(1, "Hurry!! Time Left: " + Time, false);
			
			if(timeLeft <= 0)
			{
				quest.SetState(QuestState.Failed);
				quest.markToRemove = true;
			}
		}
	}
}
