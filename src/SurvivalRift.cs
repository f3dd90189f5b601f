/*
 * Drives a survival rift on the server from settings in the rift's custom data. OnCreate reads the
 * creature loot table, quest id, spawn counts, interval and spawn mode, and removes the rift if
 * the table is missing or unknown. OnUpdate spawns waves for each tracked player and scans the
 * area to track new players. It opens timed phase 2 when the first player appears, then updates
 * each player's quest by distance and removes an empty rift. OnRemove completes the quest and
 * hands out loot for living players still inside, and fails it for the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Factory("Rifts","Survival")]
public class SurvivalRift : RiftBehaviour
{
	private int finaleCreatures = 0;
	private bool murdered = false;
	private Vector2 centerV2;

	private List<PlayerScores> activePlayers = new List<PlayerScores>();

	private Timer playerSearchTimer = new Timer(5.0);
	private string questGUID = String.Empty;

	private LootTableData creatureTable;
	private Timer spawnCheckTimer = new Timer(5.0);
	private Timer updateTimer = new Timer(1.0);
	private int spawnBehavior = 0;
	private int minPerPlayer = 1;
	private int maxPerPlayer = 3;
	private string lastCreatureGUID = String.Empty;
	private int minDebuffStacks = 5;

	/// <summary>
	/// Consecutive update ticks with no tracked players after phase 2 starts; set to 0 whenever
	/// anyone is tracked.
	/// </summary>
	private int noActivePlayersCount = -1;

	System.Random random = new System.Random();

	public override void OnCreate()
	{

		UnityEngine.Debug.Log("Now Starting SurvivalRift: "+rift.riftData.guid);
		rift.lockTiles = false;
		rift.ShowCircle = false;
		centerV2.x = rift.Point.x;
		centerV2.y = rift.Point.y;

		// Clients keep only the visual setup; spawning, quests and removal happen on the server.
		if(gc.net.IsClient)
			return;

		string LootTable = string.Empty;
		rift.riftData.customData.getString("LootTable",out LootTable,string.Empty);
		if(LootTable == string.Empty)
		{
			UnityEngine.Debug.Log("Missing LootTable");
			rift.Remove(false);
			return;
		}

		creatureTable = EGame.i.getDatabase().getTangible<LootTableData>(LootTable);
		if(creatureTable == null)
		{
			UnityEngine.Debug.Log("Invalid LootTable");
			rift.Remove(false);
			return;
		}


		// "_srq" is the quest id when none is configured; this quest is handed out, completed and
		// failed below.
		rift.riftData.customData.getString("QuestGUID", out questGUID, "_srq");

		rift.riftData.customData.getInt("MinCreaturesPerPlayer", out minPerPlayer, 1);
		rift.riftData.customData.getInt("MaxCreaturesPerPlayer", out maxPerPlayer, 3);

		float timer = 0.0f;
		rift.riftData.customData.getFloat("Timer",out timer,5.0f);
		spawnCheckTimer = new Timer(timer);
		rift.riftData.customData.getInt("SpawnBehavior", out spawnBehavior, 0);
		rift.spawnChest = false;

	}
	public override void OnRemove()
	{
		base.OnRemove();
		if(gc.net.IsClient)
			return;
		List<Item> loot = rift.riftData.getLoot();
		for(int i=0; i<activePlayers.Count; i++)
		{
			// Winners are players within Range who are alive; each one holding the quest gets it
			// completed and receives every loot item, dropped at their position when insertItem
			// returns false.
			if(Vector2.Distance(activePlayers[i].player.pos, centerV2)<rift.Range && activePlayers[i].player.health>0)
			{
				Quest q = activePlayers[i].player.Stats.quests.GetActiveQuest(this.questGUID);
				if(q!=null)
				{
					RiftQuest s = q.script as RiftQuest;
					s.UpdateRiftState(this.rift, q, QuestState.Complete);
					for(int j=0; j<loot.Count; j++)
					{
						if(!activePlayers[i].player.insertItem(loot[j],true))
						{
							WorldItem.CreateWorldItem(activePlayers[i].player.pos.x, activePlayers[i].player.pos.y, activePlayers[i].player.currentWorld, loot[j]);
						}
					}
				}
			}
			else
			{
				// Players outside the range or dead fail the quest if they hold it.
				Quest q = activePlayers[i].player.Stats.quests.GetActiveQuest(this.questGUID);
				if(q!=null)
				{
					RiftQuest s = q.script as RiftQuest;
					s.UpdateRiftState(this.rift, q, QuestState.Failed);
				}
			}
		}

	}
	public override void OnUpdate()
	{
		base.OnUpdate();
		if(gc.net.IsClient)
			return;
		// The spawn and search timers are only checked once per updateTimer period.
		if(!updateTimer.expired())
			return;
		updateTimer.reset();
		if(spawnCheckTimer.expired())
		{
			spawnCheckTimer.reset();
			for(int i=0; i<activePlayers.Count; i++)
			{
				// Each tracked player gets its own batch, so wave size grows with the player
				// count.
				int count = random.Range(minPerPlayer,maxPerPlayer);
				for(int j=0; j<count; j++)
				{
					Vector2 offset = Vector2.zero;
					offset.x = rift.Point.x + random.Range(0.0f, (float)rift.Range*0.7f);
					offset.y = rift.Point.y + random.Range(0.0f, (float)rift.Range*0.7f);

					switch(spawnBehavior)
					{
						case 0: // Picked once, same for every spawn
							if(lastCreatureGUID==string.Empty)
								lastCreatureGUID = creatureTable.GetRandomGUID();
							break;
						case 1: // Same for all, changes per wave/check
							if(i==0 || lastCreatureGUID==string.Empty)
								lastCreatureGUID = creatureTable.GetRandomGUID();
							break;
						case 2: // Always random, changes per creature
							lastCreatureGUID = creatureTable.GetRandomGUID();
							break;
						default:
							break;
					}
					Creature creature = rift.SafeSpawn(lastCreatureGUID,0,rift.Range,0,0);
					// Each creature is set to hate the player whose batch it belongs to.
					if(creature!=null)
					{
						(creature.script as BaseCreature).AddHate(activePlayers[i].player, 10.0f);
					}

				}
			}
		}
		if(playerSearchTimer.expired())
		{
			playerSearchTimer.reset();
			Entity[] entityResults = new Entity[16];
			int count = rift.world.getEntitiesInRange(centerV2,rift.Range,null,ref entityResults);
	        for (int i = 0; i < count; i++)
	        {
	            if (entityResults[i].entityTypeID == EntityType.Player)
	            {
	            	PlayerEntity player = (PlayerEntity)entityResults[i];
	            	bool found = false;
	            	// A tracked player gains one score point per scan that finds them; a new one
	            	// starts with the default score.
	            	for(int j=0; j<activePlayers.Count; j++)
					{
						if(activePlayers[j].player==player)
						{
							activePlayers[j].score++;
							found = true;
							break;
						}
					}

					if(!found)
					{
						activePlayers.Add(new PlayerScores{player=player});

					}
	            }
	        }
		}
		// The first tracked player moves the rift into phase 2, shows the circle, counts a timeout
		// as a win and restarts the clock at maxLifetime; this tick then returns, so quest
		// handling starts on the next one.
		if(rift.Phase<2)
		{
			if(activePlayers.Count>0)
			{
				rift.SetPhase(2);
				rift.ShowCircle = true;
				rift.winOnTimeOut = true;
				rift.SetTimeLeft(rift.riftData.maxLifetime);
			}
			return;
		}
		// Removals are applied after the loop so the list isn't changed while it is being indexed.
		List<PlayerScores> removeList = new List<PlayerScores>();
		for(int i=0; i<activePlayers.Count; i++)
		{
			Quest q = activePlayers[i].player.Stats.quests.GetActiveQuest(this.questGUID);
			// There are three bands, e.g. with Range 40: within 44 the player counts as inside;
			// from 44 to 69 goal 2 warns with LeaveArea; beyond 69 they are dropped and an
			// unfinished quest fails.
			if(Vector2.Distance(activePlayers[i].player.pos,centerV2)>(float)rift.Range*1.1f)
			{
				if(Vector2.Distance(activePlayers[i].player.pos,centerV2)>(float)rift.Range*1.1f+25.0f)
				{
					removeList.Add(activePlayers[i]);
					if(q!=null && q.State != QuestState.Complete)
					{
						RiftQuest s = q.script as RiftQuest;
						s.UpdateRiftState(this.rift, q, QuestState.Failed);
					}
				}
				else
				{
					if(q!=null && q.State != QuestState.Complete)
					{
						RiftQuest s = q.script as RiftQuest;
						s.UpdateRiftGoal(this.rift, q, 2, "LeaveArea",false);
					}
				}
			}
			else
			{
				// A player inside without the quest gets it; every tick the goals are rewritten,
				// and the empty goal 2 clears any LeaveArea warning.
				if(q==null)
				{
					activePlayers[i].player.Stats.quests.AddQuest(this.questGUID,0);
					q = activePlayers[i].player.Stats.quests.GetActiveQuest(this.questGUID);
				}
				if(q!=null)
				{
					RiftQuest s = q.script as RiftQuest;
					s.RiftSetup(this.rift, q);
					s.UpdateRiftState(this.rift, q, QuestState.Active);
					s.UpdateRiftGoal(this.rift, q, 0, "Kill Creatures",false);
					s.UpdateRiftGoal(this.rift, q, 1, "Time: "+rift.Time, false);
					s.UpdateRiftGoal(this.rift, q, 2, string.Empty, false);
				}
			}
		}

		for(int i=0; i<removeList.Count; i++)
		{
			activePlayers.Remove(removeList[i]);
		}

		if(activePlayers.Count>0)
		{
			noActivePlayersCount = 0;
		}
		else
		{
			noActivePlayersCount++;

			// The 11th empty tick in a row removes the rift.
			if(noActivePlayersCount>10)
			{
				rift.Remove(false);
			}
		}

	}

}
