/*
 * Runs a timed defence event around this placeable, on the server only. OnUpdate counts down both
 * the overall departure time and the per-wave time. Each spawnCheckTimer expiry enrols nearby
 * players and loads the next wave's lists. Each one-second playerUpdateTimer tick releases one
 * creature per spawn point and refreshes every enrolled player's quest text. successState is
 * shared by all of these paths: 0 while running, 1 after OnDamageDisabled reports a loss, and 2
 * once timeLeft reaches zero, which is when DoRewards pays out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Factory("Placeables","SantaPod")]
public class HolidaySantaPod : PlaceableScript
{
	/// <summary>
	/// Formats timeLeft as minutes and seconds by adding it to midnight. Hours are dropped, so 880
	/// shows 14:40 but 3700 would show 01:40.
	/// </summary>
	public string Time
	{
		get
		{
			TimeSpan t = System.TimeSpan.FromSeconds(timeLeft);
			DateTime d = DateTime.Today.Add(t);
			return d.ToString("mm:ss");
		}
	}
	/// <summary>
	/// Uses the same formatting for waveTimeLeft, which is shown while currentWave is below 7.
	/// </summary>
	public string WaveTime
	{
		get
		{
			TimeSpan t = System.TimeSpan.FromSeconds(waveTimeLeft);
			DateTime d = DateTime.Today.Add(t);
			return d.ToString("mm:ss");
		}
	}
	/// <summary>
	/// Players enrolled by AddPlayers. Each one receives the tower items and schematics once per
	/// enrolment, and is dropped when out of range, in another world, or after success.
	/// </summary>
	private List<PlayerEntity> activePlayers = new List<PlayerEntity>();
	/// <summary>
	/// 0 before the first spawn check. GetNextWave advances it, and waves 1 to 7 have lists.
	/// OnDamageDisabled forces it to 100.
	/// </summary>
	private int currentWave = 0;
	/// <summary>
	/// Index shared by all four wave lists. GetNextWave resets it to 0 and SpawnNextCreatures
	/// advances it once a second.
	/// </summary>
	private int currentSpawn = 0;
	public double timeLeft = 880;//14:40
	public double waveTimeLeft = 60; // 01:00
	/// <summary>
	/// One-second cadence for spawning and quest updates.
	/// </summary>
	private Timer playerUpdateTimer = new Timer(1);
	/// <summary>
	/// The first wave loads when the initial 60 runs out. After that, GetNextWave gives this timer
	/// each wave's value.
	/// </summary>
	private Timer spawnCheckTimer = new Timer(60);
	private System.Random random = new System.Random();
	/// <summary>
	/// 0 running, 1 failed, 2 succeeded. Waves advance and rewards are paid only in state 0.
	/// </summary>
	private int successState = 0;

	private string questGUID = "{401cb9be-1ac2-407d-a2f1-06a30de4ac20}";
	private string zombieGUID = "{63ea1bb0-053b-4898-a30d-755c9536e9a6}";

	/// <summary>
	/// Filled from placeables tagged Spawn1_1 to Spawn4_1. Index i pairs with
	/// currentWavePoint(i+1).
	/// </summary>
	Point[] spawnPoints = new Point[4];

	/// <summary>
	/// Creature GUID lists for each spawn point in the current wave. A null list means that point
	/// spawns nothing.
	/// </summary>
	private string[] currentWavePoint1 = null;
	private string[] currentWavePoint2 = null;
	private string[] currentWavePoint3 = null;
	private string[] currentWavePoint4 = null;

	/// <summary>
	/// Tower hardpoints counted for the quest text. GetSpawnPoints rebuilds this list.
	/// </summary>
	private List<Placeable> towers = new List<Placeable>();

	public override void OnWorldReady()
	{
		GetSpawnPoints();
	}

	public override void OnUpdate()
	{
		// Clients return at once, so all countdowns, spawning and quest changes happen on the
		// server.
		if (gc.net.IsClient == true)
			return;
		timeLeft -= gc.system.tick;
		waveTimeLeft -= gc.system.tick;
		// Both counters clamp at 0, which is what makes the exact timeLeft == 0 test below
		// reachable.
		if (timeLeft < 0)
		{
			timeLeft = 0;
		}
		if (waveTimeLeft < 0)
		{
			waveTimeLeft = 0;
		}

		// successState moves to 2 here, so rewards are paid once. After a loss the state is
		// already 1, so nothing is paid.
		if (timeLeft == 0 && successState == 0)
		{
			successState = 2;
			DoRewards();
		}

		// Each expiry enrols any newly nearby players before loading the next wave's lists.
		if (successState == 0 && spawnCheckTimer.expired())
		{
			spawnCheckTimer.reset();
			AddPlayers();
			Debug.Log("Checked for missed spawns................");
			GetNextWave();
		}

		if (playerUpdateTimer.expired())
		{
			playerUpdateTimer.reset();

			// Before the first wave, players are enrolled every second, so anyone arriving during
			// the opening 60 seconds is picked up within a second.
			if (currentWave == 0)
			{
				AddPlayers();
			}

			SpawnNextCreatures();

			// Leavers are collected here and removed after the loop, because removing inside the
			// indexed loop would skip the next player.
			List<PlayerEntity> deactivated = new List<PlayerEntity>();
			for (int i = 0; i < activePlayers.Count; i++)
			{
				Quest q = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
				// Enrolled players must stay in this world and within 400 units. Joining uses a
				// radius of 200 in AddPlayers, so a player can drift out to 400 before being
				// dropped.
				if (activePlayers[i].currentWorld.worldID != placeable.world.worldID || Vector2.Distance(activePlayers[i].pos, placeable.GetPosition()) > 400)
				{
					deactivated.Add(activePlayers[i]);
					continue;
				}
				else
				{
					// A missing quest is added and then read back. If it still cannot be found,
					// the player gets no text on this tick.
					if (q == null)
					{
						activePlayers[i].Stats.quests.AddQuest(questGUID, 0);
						q = activePlayers[i].Stats.quests.GetActiveQuest(questGUID);
					}
					if (q != null)
					{
						RiftQuest riftQs = q.script as RiftQuest;
						riftQs.NonRiftSetup(q, placeable.GetPosition(), 500);

						if (successState == 0)
						{
							// t0 counts empty hardpoints, t2 counts towers with UpgradeValue above
							// 0, and t1 counts the remaining built towers.
							int t0 = 0;
							int t1 = 0;
							int t2 = 0;
							for (int j = 0; j < towers.Count; j++)
							{
								if (((TowerHardpoint)towers[j].script).HasTower() == false)
									t0++;
								else if (((TowerHardpoint)towers[j].script).UpgradeValue > 0)
									t2++;
								else
									t1++;
							}
							riftQs.ForceUpdateGoal(q, 0, "Protect the pod!");
							// While currentWave is below 7, the text counts down to the next wave,
							// numbered currentWave + 1 and capped at 7. Before the first wave it
							// shows "Wave 1", and during wave 3 it shows "Wave 4 Time Left". From
							// wave 7 on it shows the departure time instead.
							if (currentWave < 7)
							{
								riftQs.ForceUpdateGoal(q, 1, string.Format("Wave {0} Time Left: {1}", Mathf.Min(currentWave + 1, 7), WaveTime));
							}
							else
							{
								riftQs.ForceUpdateGoal(q, 1, string.Format("Time Until Depature: {0}", Time));
							}
							riftQs.ForceUpdateGoal(q, 2, string.Format("Open Tower Slots: {0}\n1st Tier Towers: {1}\n2nd Tier Towers : {2}", t0, t1, t2));

							riftQs.ForceState(q, QuestState.Active);
						}
						if (successState == 1)
						{
							riftQs.ForceUpdateGoal(q, 0, "Protect the pod!");
							riftQs.ForceUpdateGoal(q, 1, "The zombies killed the pod!");
							riftQs.ForceUpdateGoal(q, 2, "");
							riftQs.ForceState(q, QuestState.Failed);
						}
						// On success the player's quest is marked complete and the player is
						// dropped, so later ticks stop updating them.
						if (successState == 2)
						{
							riftQs.ForceUpdateGoal(q, 0, "Protect the pod!", true);
							riftQs.ForceUpdateGoal(q, 1, "Merry Christmas!", true);
							riftQs.ForceUpdateGoal(q, 2, "");
							riftQs.ForceState(q, QuestState.Complete);
							deactivated.Add(activePlayers[i]);
						}
					}
				}
			}
			for (int i = 0; i < deactivated.Count; i++)
			{
				activePlayers.Remove(deactivated[i]);
			}
		}
	}

	public override void OnDeallocated()
	{
	}

	/// <summary>
	/// Marks a loss. State 1 stops further waves and rewards, timeLeft 0 zeroes the departure
	/// clock, and currentWave 100 is past every wave case.
	/// </summary>
	public override void OnDamageDisabled()
	{
		Debug.Log("#######OH NO!############");
		successState = 1;
		timeLeft = 0;
		currentWave = 100;
	}

	/// <summary>
	/// Spawns entry currentSpawn from each list that is long enough to have it, so lists of
	/// different lengths finish at different times. In wave 2, points 2 and 3 run out after two
	/// ticks while points 1 and 4 continue to five. Once every list is exhausted, nothing more
	/// spawns.
	/// </summary>
	private void SpawnNextCreatures()
	{
		if (currentWavePoint1 != null && currentSpawn < currentWavePoint1.Length)
		{
			SpawnCreature(spawnPoints[0], currentWavePoint1[currentSpawn]);
		}
		if (currentWavePoint2 != null && currentSpawn < currentWavePoint2.Length)
		{
			SpawnCreature(spawnPoints[1], currentWavePoint2[currentSpawn]);
		}
		if (currentWavePoint3 != null && currentSpawn < currentWavePoint3.Length)
		{
			SpawnCreature(spawnPoints[2], currentWavePoint3[currentSpawn]);
		}
		if (currentWavePoint4 != null && currentSpawn < currentWavePoint4.Length)
		{
			SpawnCreature(spawnPoints[3], currentWavePoint4[currentSpawn]);
		}
		currentSpawn++;
	}

	private void GetSpawnPoints()
	{
		for (int i = 0; i < spawnPoints.Length; i++)
		{
			// Builds the tags Spawn1_1 through Spawn4_1. A missing tag leaves that slot unchanged.
			string tag = string.Format("Spawn{0}_{1}", i + 1, 1);
			Placeable p = placeable.world.placeableLayer.getPlaceableByTag(tag);
			if (p != null)
			{
				// Positions are truncated to int and moved 3 units down in y.
				spawnPoints[i] = new Point((int)p.GetPosition().x, (int)p.GetPosition().y - 3);
				Debug.Log("Spawn!  " + spawnPoints[i].x + " " + spawnPoints[i].y);
			}
		}
		// Replaces towers with the result of GetPlaceables for "Tower".
		towers = placeable.world.placeableLayer.GetPlaceables("Tower");
	}

	private void SpawnCreature(Point point, string guid)
	{
		// A failed create is only logged. Creatures that are created have auto cleanup turned off.
		Creature z = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(guid), placeable.world, (point.x), (point.y), false);
		if (z == null)
		{
			Debug.Log("#################Failed to spawn creature guid: " + guid);
		}
		else
		{
			z.allowAutoCleanup = false;
		}
	}

	/// <summary>
	/// Pays every player still enrolled when the clock runs out. getLoot is called once per player,
	/// so each player gets a separate result. Players dropped for range before this point get
	/// nothing.
	/// </summary>
	private void DoRewards()
	{
		//guid for quest reward
		string guidReward = "{5e8a3630-dded-40a5-b693-33038da30add}";
		NestedLootTableData nlt = EGame.i.getDatabase().getTangible<NestedLootTableData>(guidReward);
		if (nlt != null)
		{
			for (int i = 0; i < activePlayers.Count; i++)
			{
				List<Item> items = nlt.getLoot(18, 0);
				for (int j = 0; j < items.Count; j++)
				{
					activePlayers[i].Container.AddReward(items[j]);
				}
			}
		}
	}

	private void AddPlayers()
	{
		// Uses a fixed buffer of 100 entities. The scan below stops at the first null slot, so
		// only the filled front of the buffer is examined.
		Entity[] entityList = new Entity[100];
		int count = placeable.world.getEntitiesInRange(placeable.GetPosition(), 200, null, ref entityList);

		for (int i = 0; i < entityList.Length; i++)
		{
			if (entityList[i] == null)
				break;
			if (entityList[i].entityTypeID != (int)EntityType.Player)
				continue;
			// Only players not yet enrolled are processed, so the grants below happen once per
			// enrolment. A player who is dropped and later re-enrolled receives them again.
			if (activePlayers.Contains((PlayerEntity)entityList[i]) == false)
			{
				activePlayers.Add((PlayerEntity)entityList[i]);
				// The item is first passed to RemoveCraftingItems with 64000, then inserted with
				// Charges 2.
				Item item = new Item { TangibleGUID = "{fertilizer-modifier-type}", Charges = 1 };
				((PlayerEntity)entityList[i]).Container.inventory.RemoveCraftingItems(item, 64000);
				item.Charges = 2;
				((PlayerEntity)entityList[i]).Container.inventory.Insert(item, true, true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{b96fbd9d-bab9-4545-815d-bf4e4567612b}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{6f9c2fea-0056-4719-8212-59a9f26b5933}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{bbb7da6e-33ed-4bd9-aa94-f20ef160fc88}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{f2abdfb9-46d8-4d50-b20b-93c3cf2b6aa4}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{e88a9cc2-ed83-471d-a680-3383ff354cef}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{anti-goo-tower-schematic}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{anti-shield-tower-schematic}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{anti-stealth-tower-schematic}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{santa-goo-tower-schematic}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{santa-shield-tower-schematic}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{santa-stealth-tower-schematic}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{5c590acb-f638-4b6c-8338-b7c4f10c591f}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{7f365495-ff14-40b9-9bd7-b48c1b35b953}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{tower-schematic-14}", true);
				((PlayerEntity)entityList[i]).Container.schematicList.Learn("{tower-schematic-15}", true);
			}
		}
	}

	private void GetNextWave()
	{
		// Resetting currentSpawn makes SpawnNextCreatures start every list of the new wave from
		// its first entry.
		currentSpawn = 0;
		currentWave++;
		Debug.Log("Setting Wave: " + currentWave);
		switch (currentWave)
		{
			case 1:
				{
					currentWavePoint1 = new string[] { zombieGUID, zombieGUID };
					currentWavePoint2 = new string[] { zombieGUID, zombieGUID };
					currentWavePoint3 = new string[] { zombieGUID, zombieGUID };
					currentWavePoint4 = new string[] { zombieGUID, zombieGUID };
					// The same value goes to the on-screen wave countdown and to spawnCheckTimer,
					// so the shown time and the gap before the next GetNextWave use one length.
					waveTimeLeft = 100;
					spawnCheckTimer.set(waveTimeLeft);
					break;
				}
			case 2:
				{
					currentWavePoint1 = new string[] { zombieGUID, zombieGUID, zombieGUID, zombieGUID, zombieGUID };
					currentWavePoint2 = new string[] { "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint3 = new string[] { "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}" };
					currentWavePoint4 = new string[] { zombieGUID, zombieGUID, zombieGUID, zombieGUID, zombieGUID };
					waveTimeLeft = 126;
					spawnCheckTimer.set(waveTimeLeft);
					break;
				}
			case 3:
				{
					currentWavePoint1 = new string[] { zombieGUID, zombieGUID, zombieGUID, zombieGUID, zombieGUID };
					currentWavePoint2 = new string[] { "{26af4f03-1575-4e76-afa2-6c713f6b4028}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint3 = new string[] { "{26af4f03-1575-4e76-afa2-6c713f6b4028}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint4 = new string[] { zombieGUID, zombieGUID, zombieGUID, zombieGUID, zombieGUID };
					waveTimeLeft = 126;
					spawnCheckTimer.set(waveTimeLeft);
					break;
				}
			case 4:
				{
					currentWavePoint1 = new string[] { zombieGUID, zombieGUID, zombieGUID, "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint2 = new string[] { zombieGUID, zombieGUID, zombieGUID, "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint3 = new string[] { zombieGUID, zombieGUID, zombieGUID, "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint4 = new string[] { zombieGUID, zombieGUID, zombieGUID, "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					waveTimeLeft = 126;
					spawnCheckTimer.set(waveTimeLeft);
					// Wave 4 also spawns one extra creature immediately at the fixed point (160,
					// 70), outside the per-second lists.
					SpawnCreature(new Point(160, 70), "{ec7ce4f6-7cf0-4e55-bd82-35b70a4ea824}");
					break;
				}
			case 5:
				{
					currentWavePoint1 = new string[] { "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{26af4f03-1575-4e76-afa2-6c713f6b4028}" };
					currentWavePoint2 = new string[] { "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}" };
					currentWavePoint3 = new string[] { "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}" };
					currentWavePoint4 = new string[] { "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{e3ff581d-3418-4e0a-8af8-1acc50dcfe2f}", "{7e9ca563-2110-4003-9539-6440b45f2e44}" };
					waveTimeLeft = 126;
					spawnCheckTimer.set(waveTimeLeft);
					break;
				}
			case 6:
				{
					currentWavePoint1 = new string[] { zombieGUID, zombieGUID, zombieGUID, zombieGUID, zombieGUID, "{26af4f03-1575-4e76-afa2-6c713f6b4028}" };
					currentWavePoint2 = new string[] { "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{26af4f03-1575-4e76-afa2-6c713f6b4028}" };
					currentWavePoint3 = new string[] { "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{6c93066a-d0bb-42f2-adbd-5f25721e999b}", "{26af4f03-1575-4e76-afa2-6c713f6b4028}" };
					currentWavePoint4 = new string[] { zombieGUID, zombieGUID, zombieGUID, zombieGUID, zombieGUID, "{26af4f03-1575-4e76-afa2-6c713f6b4028}" };
					waveTimeLeft = 66;
					spawnCheckTimer.set(waveTimeLeft);
					break;
				}
			case 7:
				{
					currentWavePoint1 = new string[] { "{a60fa867-06fb-4688-a54c-f03403529c2c}" };
					currentWavePoint2 = new string[] { "{a60fa867-06fb-4688-a54c-f03403529c2c}" };
					currentWavePoint3 = new string[] { "{a60fa867-06fb-4688-a54c-f03403529c2c}" };
					currentWavePoint4 = new string[] { "{a60fa867-06fb-4688-a54c-f03403529c2c}" };
					waveTimeLeft = 121;
					spawnCheckTimer.set(waveTimeLeft);
					break;
				}
			// From wave 8 on, all lists are null, so SpawnNextCreatures spawns nothing, and
			// spawnCheckTimer keeps its last value.
			default:
				currentWavePoint1 = null;
				currentWavePoint2 = null;
				currentWavePoint3 = null;
				currentWavePoint4 = null;
				Debug.Log("null");
				break;
			}
	}
}
