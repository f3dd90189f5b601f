/*
 * Runs a wave-survival encounter across the dungeon's rooms. Generate chains two rooms, EnterRoom
 * prepares the lobby (room 0) and arms a timed boss spawn in room 2, a "triggerHoldout" room
 * message starts the waves, and Update drives them frame by frame. The shared state is the pair
 * holdoutStarted/holdoutOver: both false means idle, true/false means running, and true/true means
 * finished. Entering room 0 while idle or finished calls Reset, which clears that state and kills
 * the entities in every room's world, so a finished run can only be triggered again after someone
 * re-enters the lobby.
 */
using System.Collections.Generic;
using UnityEngine;

[Factory("Dungeons", "HoldoutDungeon")]
public class HoldoutDungeon : DungeonScript {
	/// <summary>
	/// Set by the trigger message. Together with holdoutOver it decides whether Update spawns
	/// waves, shakes the camera, or watches for the lobby to be cleared.
	/// </summary>
	private bool holdoutStarted;
	private bool holdoutOver;
	/// <summary>
	/// Seconds between wave spawns. When a holdout starts, CollectRules replaces the 30 with the
	/// lobby map's WaveSpeed value.
	/// </summary>
	private Timer waveTick = new Timer(30);
	private Timer lightComeOn = new Timer(5);
	private List<DungeonVehicleSpawner> dungeonVehicleSpawners;
	private List<DungeonSpawner> dungeonSpawners;
	/// <summary>
	/// Index handed to every DungeonSpawner on each waveTick. It is also incremented for the final
	/// wave that produced nothing.
	/// </summary>
	private int currentWave;
	private bool lightOn;
	/// <summary>
	/// Vertical sky scroll applied while the holdout runs, read from the lobby map's MoveY value.
	/// </summary>
	private float holdoutMoveY;

	private DungeonGate entryGate;
	private DungeonGate exitGate;

	/// <summary>
	/// Delay between entering room 2 and creating the boss. It restarts on every entry into that
	/// room.
	/// </summary>
	private Timer crabSpawnTimer = new Timer(10);
	/// <summary>
	/// Non-null once the boss exists, which stops Update from creating a second one until Reset
	/// clears it.
	/// </summary>
	private Creature crabBoss;
	private bool spawnStarted;
	
	/// <summary>
	/// Returns all holdout state to idle and kills every entity listed in each room's world. It
	/// also sets dungeonSpawners to null, so CollectPlaceables must run before any wave can spawn
	/// again.
	/// </summary>
	public void Reset(Dungeon dungeon)
	{
		TogglePower(dungeon, "Box_Sign_01_On", true);
		TogglePower(dungeon, "Jail_Light", false);

		holdoutStarted = false;
		holdoutOver = false;

		dungeonVehicleSpawners = null;
		dungeonSpawners = null;
		currentWave = 0;

		lightOn = false;
		holdoutMoveY = 0;

		crabBoss = null;
		spawnStarted = false;

		for (int x = 0; x < dungeon.rooms.Count; x++) {
			DungeonRoom room = dungeon.rooms[(byte)x];

			EdgeDynamicWorld world = (EdgeDynamicWorld)EGame.i.getWorldByID(room.worldID);
			if (world != null) {
				foreach (Entity e in world.entities) {
					e.kill();
				}
			}
		}
	}

	public override void LeaveDungeon(Dungeon dungeon, PlayerEntity player)
	{
    }

	/// <summary>
	/// generate the dungeon, call dungeonReady when finished
	/// </summary>
	/// <param name="dungeon"></param>
	/// <param name="rootRoom"></param>
	/// <param name="dungeonReady"></param>
	public override void Generate(Dungeon dungeon, DungeonRoom rootRoom, OnDungeonReady dungeonReady) {
		// Chains the first two room entries of the dungeon data onto rootRoom and marks the second
		// one as deepest. dungeonReady is called synchronously before the method returns.
		DungeonRoom nextRoom = rootRoom;
		nextRoom = dungeon.AddRoom(nextRoom, dungeon.Data.rooms[0]); //lobby
		nextRoom = dungeon.AddRoom(nextRoom, dungeon.Data.rooms[1]); //holdout room
		dungeon.deepestRoom = nextRoom;

		Debug.Log("Holdout dungeon generated");

		if (dungeonReady != null) {
			dungeonReady(dungeon.ID);
		}
	}

	/// <summary>
	/// called for server for each room a player enters, and when they are placed on a client
	/// </summary>
	/// <param name="dungeon"></param>
	/// <param name="player"></param>
	/// <param name="room"></param>
	/// <param name="targetDoorID"></param>
	public override void EnterRoom(Dungeon dungeon, PlayerEntity player, DungeonRoom room, byte targetDoorID)
	{
		EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(room.worldID);

		if(world != null)
		{
			// The lobby door is locked in the world of whichever room is entered, not only in room
			// 0.
			DungeonDoor door = world.placeableLayer.getPlaceableByTag("lobby_door").script as DungeonDoor;
			door.Locked = true;
		}

		// Entering room 2 restarts the boss countdown. Update creates the boss once it expires,
		// and only while crabBoss is still null.
		if(room.roomID == 2)
		{
			Debug.Log("Spawning Crab");
			crabSpawnTimer.reset();
			spawnStarted = true;
		}
		

		if (room.roomID != 0)
			return;

		// An idle or finished holdout is wiped before setup. Reset has to come before
		// CollectPlaceables because Reset nulls the spawner list that CollectPlaceables refills.
		// Entering mid-holdout keeps the running state and only refreshes the references.
		if (holdoutStarted == false || holdoutOver == true)
			Reset(dungeon);
		lightComeOn.reset();

		dungeon.randomizeDoors = false;

		CollectPlaceables(dungeon, room);

		TogglePower(dungeon, "Box_Sign_01_On", true);

		if (world != null)
			world.SetCustomSky("HoldoutSky");

		//if the player has not started the holdout or it is over. open the door
		if (holdoutStarted == false || holdoutOver == true)
		{
			entryGate.Open = true;
		}
	}

	/// <summary>
	/// Caches the spawners and both gates from the given room's world. If that world is not loaded,
	/// the previous references are kept.
	/// </summary>
	private void CollectPlaceables(Dungeon dungeon, DungeonRoom room)
	{
		EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(room.worldID);

		if (world == null)
			return;

		dungeonSpawners = world.placeableLayer.GetPlaceables<DungeonSpawner>();
		dungeonVehicleSpawners = world.placeableLayer.GetPlaceables<DungeonVehicleSpawner>();
		entryGate = world.placeableLayer.getPlaceableByTag("Lobby_Gate").script as DungeonGate;
		exitGate = world.placeableLayer.getPlaceableByTag("BossRoom_Gate").script as DungeonGate;
	}

	/// <summary>
	/// Reads wave timing from the lobby world's customData, trying each key as an int first and
	/// then as a float. For example, WaveSpeed stored as the int 20 gives floatValue 20, so
	/// waveTick is set to 20. currentWave restarts at 0.
	/// </summary>
	private void CollectRules(Dungeon dungeon)
	{
		EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(dungeon.rooms[(byte)0].worldID);

		if (world == null)
			return;

		int intValue = 0;
		int waveSpeed = 0;
		float floatValue = 0;

		//Game rules can be set in the editor.  Only in the editor.  These must be in the lobby room map!!
		if (world.customData.get<int>("WaveSpeed", out intValue) == false)
		{
			world.customData.get<float>("WaveSpeed", out floatValue);
		}
		else
		{
			floatValue = intValue;
		}

		// waveSpeed is only the int slot for MoveY here; the WaveSpeed value went through
		// intValue.
		if (world.customData.get<int>("MoveY", out waveSpeed) == false)
		{
			world.customData.get<float>("MoveY", out holdoutMoveY);
		}
		else
		{
			holdoutMoveY = waveSpeed;
		}

		waveTick.set(floatValue);
		currentWave = 0;
	}

	private void TogglePower(Dungeon dungeon, string lightName, bool on)
	{
		EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(dungeon.rooms[(byte)0].worldID);

		if (world == null)
			return;

		int i = 0;
		Placeable light;
		while (true)
		{
			light = world.placeableLayer.getPlaceableByTag(lightName + "_" + i);
			break;
		}
	}

	public override void Update(Dungeon dungeon) {

		DungeonRoom lobby = dungeon.rooms[(byte)0];
		EdgeAlternateWorld lobbyWorld = (EdgeAlternateWorld)EGame.i.getWorldByID(lobby.worldID);

		// If room 2's world or its crabSpawn placeable is missing, crabBoss stays null and the
		// spawn is retried on the next Update.
		if(spawnStarted && crabSpawnTimer.expired() && crabBoss == null)
		{
			EdgeAlternateWorld bossWorld = (EdgeAlternateWorld)EGame.i.getWorldByID(dungeon.rooms[(byte)2].worldID);

			if(bossWorld != null)
			{
				Placeable crabSpawner = bossWorld.placeableLayer.getPlaceableByTag("crabSpawn");
				if(crabSpawner != null)
				{
					crabBoss = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>("{979b98bb-16bc-4447-89eb-47290b534482}"), crabSpawner.world, crabSpawner.Middle.x, crabSpawner.Middle.y, false);
					// The death handler opens the boss room gate.
					crabBoss.onEntityEvent += crabBoss_onEntityEvent;
				}
			}
		}

		// While the holdout runs, the camera shakes every frame, but only for a client viewing the
		// lobby.
		if (holdoutStarted == true && holdoutOver == false)
		{
			if(EGame.i.currentWorld == lobbyWorld)
			{
				gc.system.ShakeCamera(.1f, .1f);
			}
		}

		// After the last wave, the exit gate opens once no live creature remains in the lobby.
		// Null and _killed entries are ignored, and the check repeats on every Update.
		if (holdoutOver == true)
		{
			lobbyWorld = (EdgeAlternateWorld)EGame.i.getWorldByID(lobby.worldID);
			if (lobbyWorld != null)
			{
				bool found = false;
				for (int x = 0; x < lobbyWorld.entities.Count; x++)
				{
					if (lobbyWorld.entities[x] == null)
						continue;

					if (lobbyWorld.entities[x]._killed == true)
						continue;

					if (lobbyWorld.entities[x].entityTypeID == (int)EntityType.Creature)
					{
						found = true;
						break;
					}
				}

				if (found == false)
				{
					exitGate.Open = true;
				}
			}
		}

		if (holdoutStarted == false || holdoutOver == true)
			return;

		if (waveTick.expired() == true)
		{
			// Without collected spawners, Update returns before waveTick is reset, so this check
			// repeats each frame until spawners exist.
			if (dungeonSpawners == null)
				return;

			bool anyFound = false;

			for (int x = 0; x < dungeonSpawners.Count; x++)
			{
				// Every spawner gets the same wave index, and each creature spawned gets
				// aggroRange 1000.
				Creature c = dungeonSpawners[x].DoSpawnWave(currentWave);
				if (c != null)
				{
					anyFound = true;
					(c.script as BaseCreature).aggroRange = 1000;
				}
			}

			currentWave++;

			// The holdout ends at the first wave index for which every spawner returned null. For
			// example, with spawners that produce waves 0 to 4, the tick at index 5 yields
			// nothing, currentWave becomes 6 and holdoutOver is set.
			if (anyFound == false)
			{
				TogglePower(dungeon, "Jail_Light", true);
				TogglePower(dungeon, "Box_Sign_01_Off", false);
				holdoutOver = true;

				if (lobbyWorld != null)
				{
					lobbyWorld.PlaySound("Holdout_Victory_Sound", 0, 0);
					lobbyWorld.SetSkyMove(0, 0);
				}
			}

			waveTick.reset();


		}
		
	}

	/// <summary>
	/// Receives the boss's entity events. When the boss is murdered, it opens the BossRoom_Gate of
	/// the world the boss died in. It returns true for every event.
	/// </summary>
	bool crabBoss_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
	{
		if (entity != null)
		{
			if (evt == EntityEvent.murdered)
			{
				if (entity.currentWorld != null && entity.currentWorld is EdgeAlternateWorld)
				{
					DungeonGate bossHatch = (entity.currentWorld as EdgeAlternateWorld).placeableLayer.getPlaceableByTag("BossRoom_Gate").script as DungeonGate;
					bossHatch.Open = true;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Only "triggerHoldout" is handled. The method returns true for unrecognised messages and when
	/// the trigger comes from any room other than 0. It returns false both when it starts the
	/// holdout and when one is already running or finished.
	/// </summary>
	public override bool ReceiveRoomMessage(Dungeon dungeon, byte roomID, string message)
	{
		DungeonRoom room = dungeon.rooms[roomID];

		switch (message)
		{
			case "triggerHoldout":
				{
					if (roomID != 0)
						return true;
					if (holdoutStarted || holdoutOver)
						return false;

					// These two calls run first because the vehicle loop and the entry gate below
					// need freshly cached placeables, and the sky move needs holdoutMoveY.
					CollectRules(dungeon);
					CollectPlaceables(dungeon, room);

					for (int x = 0; x < dungeonVehicleSpawners.Count; x++)
					{
						dungeonVehicleSpawners[x].DoSpawn();
					}

					entryGate.Open = false;

					TogglePower(dungeon, "Box_Sign_01_On", false);
					TogglePower(dungeon, "Box_Sign_01_Off", true);

					EdgeAlternateWorld world = (EdgeAlternateWorld)EGame.i.getWorldByID(dungeon.rooms[(byte)0].worldID);
					if (world != null)
					{
						world.PlaySound("Jailhouse_Alarm", 0,0);						
						world.SetSkyMove(0,holdoutMoveY);

						if(EGame.i.currentWorld == world)
						{
							gc.system.ShakeCamera(.1f, 1f);
						}
					}

					// The flags are set last; from here on, Update ticks waves.
					holdoutOver = false;					
					holdoutStarted = true;
					return false;
				}
		}

		return true;
	}
}
