/*
 * Runs a temporary alternate world whose rules, sky, music and camera shake come from an
 * AlternateWorldData record and, for non-dungeon worlds, from its own customData. loadLevel can
 * start a paused collapse timer, and OnReady unpauses it. Each update then tints the sky, pushes
 * music and ambience, shakes the camera and, once the timer expires, kills every entity and asks
 * the world manager to deallocate the world. On a non-client, update also gives the world's
 * associated quest to any player inside who lacks it, every questHeartbeat interval. Allocated
 * first locks out all editing, then applies worldData and finally customData, so later sources
 * override earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using UnityEngine;

public class EdgeAlternateWorld : EdgeDynamicWorld
{
	/// <summary>
	/// Lowercased into the database key "world_&lt;name&gt;" when Allocated has no worldData, and
	/// written to the collapse log.
	/// </summary>
	public string systemName;

	public event onCallback onWorldRemoved;

	public bool savedWorld = false;
	public bool staticWorld = false;
	/// <summary>
	/// Null means the world never collapses; startCollapse or loadLevel creates it.
	/// </summary>
	public Timer unstableTimer;
	public int worldIndex;
	public double lastTimestamp;
	public bool collapsed = false;
	/// <summary>
	/// On a non-client, paces the passes that hand out the associated quest.
	/// </summary>
	public Timer questHeartbeat = new Timer(2.0d);
	public float worldShake = 0.0f;
	/// <summary>
	/// Becomes the green channel of the sky colour while this is the current world; customData key
	/// "openTileLight" can override it.
	/// </summary>
	public float openTileLight = 1.0f;
	public AlternateWorldType alternateWorldType;
	public AlternateWorldData worldData = null;

	public ushort dungeonID;
	public byte roomID;

	public EdgeAlternateWorld(string name, int tileSize, TangibleDatabase database) : base(name, tileSize, database)
	{
		lastTimestamp = NetTime.Now;
		biomeMapping.setBiome(Biome.None);
	}

	public void startCollapse(float lifetime)
	{
		unstableTimer = new Timer(lifetime);
	}

	public override void update()
	{
		if (EGame.i == null)
			return;

		if (ReferenceEquals(EGame.i.currentWorld, this))
		{
			// For example, openTileLight 0.5 gives the colour (0, 0.5, 1, 1).
			EGame.i.skyColor = new Color(0, openTileLight, 1, 1);
		}

		// Pressure of 100 is added on every update, but only while the local player is inside this
		// world.
		if (worldData != null && EGame.i.getLocalPlayer() != null && ReferenceEquals(EGame.i.getLocalPlayer().currentWorld, this))
		{
			if(worldData.music != String.Empty)
				EGame.i.music.AddPressure(worldData.music, 100);
			if(worldData.ambience != String.Empty)
				EGame.i.ambience.AddPressure(worldData.ambience, 100);
		}

		if (worldShake != 0.0f && ReferenceEquals(EGame.i.currentWorld, this))
		{
			gc.system.ShakeCamera(0.1f, worldShake);
		}

		if (unstableTimer != null)
		{
			// Entities are killed before the world manager deallocates the world by worldID.
			if (unstableTimer.expired())
			{
				CollapseWorld();
				EGame.i.getWorldManager().DeallocateWorld(worldID);
			}
		}

		// Players who arrive later get the quest within one heartbeat, and players who already
		// have it are skipped, so it is never added twice.
		if(worldData != null && !gc.net.IsClient && worldData.associatedQuest != String.Empty)
		{
			if (questHeartbeat.expired())
			{
				for (int i = 0; i < entities.Count; i++)
				{
					if (entities[i].entityTypeID != EntityType.Player)
						continue;
					PlayerEntity player = (PlayerEntity)entities[i];
					if (player.Stats.quests.HasQuest(worldData.associatedQuest))
						continue;
					player.Stats.quests.AddQuest(worldData.associatedQuest);
				}

				questHeartbeat.reset();
			}
		}
		base.update();
	}

	public override void loadLevel(WorldSettings settings)
	{
		// Settings must be EdgeAlternateWorldSettings, or this cast throws.
		EdgeAlternateWorldSettings s = (EdgeAlternateWorldSettings)settings;
		if (s.collapsing)
		{
			unstableTimer = new Timer(s.collapseTime);
			// Paused so the countdown does not run during loading; OnReady resumes it.
			unstableTimer.pause();
		}
		savedWorld = s.savedWorld;

		// For unsaved worlds on a non-client, placeable nodes are marked not to be saved.
		if (!savedWorld && !gc.net.IsClient)
		{
			List<Placeable> placeables = placeableLayer.GetAllPlaceables();
			foreach (Placeable placeable in placeables)
			{
				if (placeable.getPIOSNode() == null)
					continue;

				placeable.getPIOSNode().save = false;
			}
		}

		base.loadLevel(settings);
	}

	public void CollapseWorld()
	{
		collapsed = true;
		Debug.Log("world has collapsed: " + systemName);
		// Locks the entity list while killing every entity.
		lock (entities)
		{
			foreach (Entity entity in entities)
			{
				entity.kill();
			}
		}
	}
	public bool HasOccupant()
	{
		lock (entities)
		{
			foreach (Entity entity in entities)
			{
				// Returns true at the first Player entity; any other entity types do not count.
				if (entity.entityTypeID == EntityType.Player)
					return true;
			}
			return false;
		}
	}

	public void IndexDoors(Dungeon dungeon, DungeonRoom room)
	{
		List<DungeonDoor> doors = placeableLayer.GetPlaceables<DungeonDoor>();
		for (int i = 0; i < doors.Count; i++)
		{
			// Tags follow list order: door0, door1, and so on.
			doors[i].placeable.NameTag = "door" + i;
		}
	}

	public void RandomizeDoors(Dungeon dungeon, DungeonRoom room)
	{
		List<DungeonDoor> doors = placeableLayer.GetPlaceables<DungeonDoor>();
		// The first call for a room stores a shuffled permutation in room.customData, and later
		// calls replay it so the room keeps the same door mapping.
		if (room.customData.contains("randomized"))
		{
			for (int i = 0; i < doors.Count; i++)
			{
				int doorIndex = 0;
				// A door with no stored entry keeps its current tag.
				if (room.customData.get("door" + i, out doorIndex))
				{
					doors[i].placeable.NameTag = "door" + doorIndex;
				}
			}
		}
		else
		{
			room.customData.add("randomized", true);
			List<int> indexes = new List<int>();
			for (int i = 0; i < doors.Count; i++)
			{
				indexes.Add(i);
			}
			// For example, with 3 doors shuffled to [2,0,1], the first door is tagged door2 and
			// the pair "door0"=2 is stored.
			indexes.Shuffle();
			for (int i = 0; i < doors.Count; i++)
			{
				room.customData.add("door" + i, indexes[i]);
				doors[i].placeable.NameTag = "door" + indexes[i];
			}
		}
	}

	public void Allocated()
	{
		// Locked-down defaults and gravity 30 hold unless LoadWorldData replaces them.
		allowPowergridView = false;
		allowPlaceableRemove = false;
		allowPlaceablePlacement = false;
		allowTileRemove = false;
		allowTilePlacement = false;
		allowDropItems = false;
		gravity = 30.0f;
		placeableLayer.ready();

		if (GetSky() != null)
		{
			GetSky().SetCustomSky("Worlds/sky_dungeon");
		}

		if (worldData == null)
		{
			// For example, systemName "Cave" looks up "world_cave".
			worldData = EGame.i.getDatabase().getTangible<AlternateWorldData>("world_" + systemName.ToLower());
		}

		var placeables = placeableLayer.GetAllPlaceables();
		for (int i = 0; i < placeables.Count; i++)
			placeables[i].Allocated();

		if (worldData != null)
		{
			LoadWorldData(worldData);
		}

		// Applied after worldData, so its sky, light and shake values win.
		if (dungeonID == 0)
			LoadWorldCustomData();
	}

	public void LoadWorldData(AlternateWorldData data)
	{

		if (GetSky() != null)
		{
			// An empty background falls back to the default dungeon sky.
			if (data.background != String.Empty)
			{
				GetSky().SetCustomSky(worldData.background);
			}
			else GetSky().SetCustomSky("Worlds/sky_dungeon");
		}
		allowPowergridView = data.allowPowergridView;
		allowPlaceableRemove = data.allowPlaceableRemove;
		allowPlaceablePlacement = data.allowPlaceablePlacement;
		allowTileRemove = data.allowTileRemove;
		allowTilePlacement = data.allowTilePlacement;
		allowDropItems = data.allowDropItems;
		allowJetpacks = data.allowJetpacks;
		// gravityModifier replaces gravity outright.
		gravity = data.gravityModifier;
		worldData = data;
	}

	public void LoadWorldCustomData()
	{
		if(GetSky() != null)
		{
			if(customData.contains("skyImage"))
			{
				String skyImage = String.Empty;
				customData.get("skyImage", out skyImage);
				GetSky().SetCustomSky(skyImage);
			}
		}

		if (customData.contains("openTileLight"))
		{
			customData.get("openTileLight", out openTileLight);
		}

		float skyMoveX = 0;
		float skyMoveY = 0;

		// The value may be stored as an int or a float: the int read is tried first and the float
		// read is the fallback. An int 3 becomes 3.0f. If the key is absent, the value stays 0.
		if (customData.contains("skyMoveX"))
		{
			int intResult = 0;
			if (!customData.get("skyMoveX", out intResult))
				customData.get("skyMoveX", out skyMoveX);
			else
				skyMoveX = intResult;
			
		}

		if (customData.contains("skyMoveY"))
		{
			int intResult = 0;
			if (!customData.get("skyMoveY", out intResult))
				customData.get("skyMoveY", out skyMoveY);
			else
				skyMoveY = intResult;
		}

		if (GetSky() != null)
		{
			GetSky().SetSkyMove(skyMoveX, skyMoveY);
		}

		// The value uses the same int-or-float read; any nonzero result makes update shake the
		// camera.
		if(customData.contains("worldShake"))
		{
			int intResult = 0;
			if (!customData.get("worldShake", out intResult))
				customData.get("worldShake", out worldShake);
			else
				worldShake = intResult;
		}

		String predefEventPath;
		// Created only on a non-client, and only while no event exists at (0,0), so repeated calls
		// make no duplicate; it covers the whole world, from (0,0) to width and height.
		if (!ENet.i.IsClient && customData.contains("predefEvent") && predefinedEventManager.GetPredefinedEvent(0, 0) == null)
		{
			if (customData.get("predefEvent", out predefEventPath))
			{
				predefinedEventManager.CreatePredefinedEvent(this, EGame.i.getDatabase().getTangible<PredefinedEventData>(predefEventPath), 0, 0, width, height);
			}
		}
	}

	public override void OnReady()
	{
		if (unstableTimer != null)
		{
			// Resumes the collapse timer that loadLevel paused.
			unstableTimer.unpause();
		}
		base.OnReady();
	}

	public override void onRemoved()
	{
		// Raised only when a handler is attached.
		if (onWorldRemoved != null)
		{
			onWorldRemoved();
		}
	}
}

public class EdgeAlternateWorldSettings : EdgeDynamicWorldSettings
{
	public bool savedWorld = false;
	/// <summary>
	/// When true, loadLevel builds a paused Timer from collapseTime.
	/// </summary>
	public bool collapsing = false;
	public float collapseTime = 0.0f;
	public List<String> spawnData = new List<String>();
}
