/*
 * A tile world with a foreground and a background terrain layer, adding rules for digging,
 * filling, damaging, repairing, placing placeables and finding spawn spots, and owning managers
 * for vehicles, rifts, raids, precipitation, lasers and predefined events. Setup runs PostSetup to
 * build the managers, loadLevel to read settings and queue the sky renderer, OnPreLoaded to apply
 * formations, placeable layouts, event definitions and unaffected tiles, then Ready, which sets
 * the flag that gates update and fixedUpdate. Tile edits pass through a Can* check, change the
 * local map and, when connected and replicated, forward the same action to the WorldNetChunk
 * owning the tile. Neighbour queries share two Point buffers that each sampling call overwrites.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Raised by OnDigTile and OnFillTile, with the tile coordinates narrowed to ushort.
/// </summary>
public delegate void OnTileChangeEvent(TileChangeEvent TileChangeEvent, bool foreground, ushort x, ushort y);

public class EdgeDynamicWorld : EdgeWorld
{
	SkyRenderer skyRenderer;
	[HideInInspector] public int seed;
	public static PlaceableFactory placeableFactory = new PlaceableFactory();
	bool sky;
	public VehicleManager vehicleManager;
	public RiftManager riftManager;
    public RaidManager raidManager;
    public PrecipitationManager precipitationManager;
    public FormationManager formationManager;
	public LaserManager laserManager;
	public PredefinedEventManager predefinedEventManager;
	public nCreatureSpawner spawner;

	public bool ready = false;
	public EnergyMap energyMap;
	public WorldNet worldNet;
	/// <summary>
	/// Scratch buffer for the four edge neighbours, filled by SampleNeighbours in the order up,
	/// right, down, left; its contents hold only until the next sampling call.
	/// </summary>
	Point[] sampleNeigh = new Point[4];
	/// <summary>
	/// Scratch buffer for all eight surrounding tiles, filled by SampleAllNeighbours and read by
	/// OnDigTile.
	/// </summary>
	Point[] sampleAllNeigh = new Point[8];
    public event OnTileChangeEvent onTileChangeEvent;	

	public EdgeDynamicWorld(string name, int tileSize, TangibleDatabase database) : base(name, tileSize, database)
	{
	}
	
	/// <summary>
	/// Each manager except the laser manager receives this world; predefinedEventManager must exist
	/// before GetBiome, IsPredefinedEventLocked or OnPreLoaded run, since they call it without a
	/// null check.
	/// </summary>
	public override void PostSetup()
	{
		base.PostSetup();
		vehicleManager = new VehicleManager(this);
		spawner = new nCreatureSpawner(this);
        riftManager = new RiftManager(this);		
		raidManager = new RaidManager(this);		
		precipitationManager = new PrecipitationManager(this);
		laserManager = new LaserManager();
		predefinedEventManager = new PredefinedEventManager(this);
	}

	public override Biome GetBiome(int x, int y) 
	{
		// Biome.None means no event overrides this tile, so the base biome is used; any other
		// value wins over the base.
		Biome biome = predefinedEventManager.GetBiomeOverride(x, y);
		if (biome == Biome.None) return base.GetBiome(x, y);
		return biome;
	}

	public void SetCustomSky(string sky)
	{
		// The renderer is created later on the main thread, so it may still be null here; the
		// server also relays the change through worldNet.
		if (GetSky() != null)
			GetSky().SetCustomSky(sky);

		if (gc.net.IsServer && worldNet != null)
			worldNet.SetCustomSky(sky);
	}

    public void SetSkyMove(float x, float y)
    {
        if (GetSky() != null)
            GetSky().SetSkyMove(x, y);

        if (gc.net.IsServer && worldNet != null)
            worldNet.SetSkyMove(x, y);
    }

	public CustomData customData = new CustomData();

	public bool allowPowergridView = true;
	public bool allowPlaceableRemove = true;
	public bool allowPlaceablePlacement = true;
	public bool allowTileRemove = true;
	public bool allowTilePlacement = true;
	public bool allowPlantPlacement = true;
	public bool allowPlantRemove = true;
	public bool allowDropItems = true;
	public bool allowJetpacks = true;

	Timer checkBaseTimer = new Timer(1.0f);
	public SpriteTextManager spriteTextManager = new SpriteTextManager();
	ExposureWarning exposureWarning = new ExposureWarning();
	/// <summary>
	/// Passed to the creature spawner each update.
	/// </summary>
	protected bool isDay = true;

	public void PlaySound(string soundGUID, float x = 0f, float y = 0f)
	{
		// Both id overloads resolve the sound through the database; left at their defaults, the
		// coordinates put the sound at the world origin.
		PlaySound(EGame.i.getDatabase().getTangible<SoundData>(soundGUID), new Vector2(x, y));
	}

	public void PlaySound(uint soundUUID, float x = 0f, float y = 0f)
	{
		PlaySound(EGame.i.getDatabase().getTangible<SoundData>(soundUUID), new Vector2(x, y));
	}

	public void PlaySound(SoundData soundData, Vector2 location)
	{
		// A sound that failed to resolve is dropped silently. The server broadcasts by uniqueID
		// even for a world that is not current, while local playback happens only for the current
		// world.
		if (soundData == null) return;
		if (gc.net.IsServer && worldNet != null)
			worldNet.PlaySound(soundData.uniqueID, location.x, location.y);

		if (EGame.i.currentWorld == this)
			gc.system.sound.Play(soundData, location);
	}

    public SkyRenderer GetSky()
    {
        return skyRenderer;
    }

	public override void loadLevel(WorldSettings settings)
	{
		// Settings must be EdgeDynamicWorldSettings, otherwise the cast throws
		// InvalidCastException.
		EdgeDynamicWorldSettings dynamicSettings = (EdgeDynamicWorldSettings)settings;
		sky = dynamicSettings.sky;
		seed = dynamicSettings.seed;

		if (sky  && EGame.i != null)
		{
			// The renderer is built inside a message for the main thread, so skyRenderer stays
			// null until that message is processed.
			ThreadEvents.AddThreadMessage(Threads.Main, (ThreadMessage msg) =>
			{
				skyRenderer = new SkyRenderer();
			});
		}

		// The creature counter is reset before the base load runs.
		Creature.CreatureCount = 0;
		base.loadLevel(settings);

		// Only a non-client with a network object builds the energy map, seeded with the world
		// seed.
		if (gc.net != null && !gc.net.IsClient)
			energyMap = new EnergyMap(this, seed);
	}

	public override void OnPreLoaded(EdgeWorldSettings settings)
    {
		// Same cast as loadLevel; the settings must be the dynamic type.
		EdgeDynamicWorldSettings dynamicSettings = (EdgeDynamicWorldSettings)settings;

		if(dynamicSettings.formationManager != null)
		{
			formationManager = dynamicSettings.formationManager;
		}
		else
		{
			// Without a supplied manager, a new one is set up from the seed field, which loadLevel
			// sets, and the world size.
			formationManager = new FormationManager();
			formationManager.Setup(seed, width, height);
		}
			
		if(dynamicSettings.createdLayer != null)
		{
			// An empty home list keeps the default placeable layer; only a non-empty list
			// overrides it.
			if(dynamicSettings.createdLayer.placeableHomes.Count > 0)
			    placeableLayer.OverrideSetup(this, dynamicSettings.createdLayer);
		}

		if(dynamicSettings.predefinedEvents != null)
		{
			if(dynamicSettings.predefinedEvents.Count > 0)
				predefinedEventManager.Setup(this, dynamicSettings.predefinedEvents);
		}

		if(dynamicSettings.tilesUnaffected != null)
		{
			if(dynamicSettings.tilesUnaffected.Count > 0)
			{
				for(int i = 0; i < dynamicSettings.tilesUnaffected.Count; i++)
				{
					// Each listed point is flagged by its hash, which later exempts it from event
					// locks.
					AddTileInfoFlag(dynamicSettings.tilesUnaffected[i].GetHash(), TileInfo.WasTileUnaffected);
				}
			}
		}

		// The base pre-load runs only after the formations, placeables, events and tile flags
		// above are in place.
		base.OnPreLoaded(settings);
    }

	public bool IsPredefinedEventLocked(int x, int y)
	{
		// A tile flagged as unaffected is never locked, even inside an event area; otherwise it is
		// locked only when an event covers it and reports its tiles locked.
		if((GetTileInfo(x,y) & TileInfo.WasTileUnaffected) == TileInfo.WasTileUnaffected)
			return false;

		PredefinedEvent pe = predefinedEventManager.GetPredefinedEvent(x, y);

		if(pe != null)
		{
			if(pe.IsTileLocked())
			{
				return true;
			}
		}

		return false;
	}

	public override void OnAddedEntity(Entity entity)
	{
	}

	public override void onRemovedEntity(Entity entity)
	{
	}
	
	public void Ready()
	{
        // Repeat calls return at once, so OnReady runs at most once per world.
        if (ready)
			return;

		LoadingUI.Open();
		// Tile health is created before OnReady, so overrides can use it.
		map.tileHealther = new TileHealth(this);

        Debug.Log(name + "Ready..OnReady...");
		OnReady();

		// The flag is set only after OnReady returns, so update and fixedUpdate do nothing while
		// OnReady runs.
		ready = true;
		LoadingUI.Close();
	}

	public virtual void OnReady()
	{
	}

	/// <summary>
	/// The event fires only when it has subscribers and fireEvent is true. A foreground dig then
	/// refreshes the State layer of the eight surrounding tiles but not the tile itself: digging
	/// (5,5) updates every tile from (4,4) to (6,6) except (5,5).
	/// </summary>
	public virtual void OnDigTile(bool foreground, int x, int y, bool fireEvent = true)
	{
		if(onTileChangeEvent != null && fireEvent)
			onTileChangeEvent(TileChangeEvent.Dig, foreground, (ushort)x, (ushort)y);



		if(foreground)
		{
			SampleAllNeighbours(x, y);
			for (int i = 0; i < 8; i++)
			{
				int npx = sampleAllNeigh[i].x;
				int npy = sampleAllNeigh[i].y;
				
				map.updateTile(LayerType.State, npx, npy);
			}
		}
	}
	
	public virtual void OnFillTile(bool foreground, int x, int y, bool fireEvent = true)
	{
		if(onTileChangeEvent != null  && fireEvent)
			onTileChangeEvent(TileChangeEvent.Fill, foreground, (ushort)x, (ushort)y);
	}

	public override void fixedUpdate()
	{
		if (!ready) 
			return;
			
		base.fixedUpdate();
	}
	
	public override void update()
	{
		if (!ready) 
			return;

		// Tile health advances before the managers and the base update each frame.
		if(map.tileHealther != null)
			map.tileHealther.UpdateTileHealth();

		if (riftManager != null) riftManager.Update();


		if (predefinedEventManager != null) predefinedEventManager.Update();
        if(precipitationManager != null) precipitationManager.Update();

        // Update creature spawns on the Server Only
		if (!gc.net.IsClient)
			spawner.Update(isDay);


		base.update();
	}

	public override void draw(string camera, int xstart, int ystart, int xrange, int yrange)
	{
		// Each block matches one camera name; the sky is drawn before the base world for its
		// camera.
		if (camera == f.S.A.jn(-1639531387))
		{
			if (EGame.i.showSky && skyRenderer != null)
				skyRenderer.draw();
		}

		// On this camera rift effects go beneath the base world and the energy map above it.
		if(camera == f.S.A.jn(-1639531381))
		{
			if (riftManager != null) riftManager.Draw(EffectDepth.First, xstart, ystart, xrange, yrange);
            
		}


		base.draw(camera, xstart, ystart, xrange, yrange);
		
		if(camera == f.S.A.jn(-1639531381))
		{
			if (energyMap != null)
				energyMap.Draw(xstart, ystart, xrange, yrange);
		}

        if (camera == f.S.A.jn(-1639531267))
        {
            // Overlay text, lasers and the exposure warning need a local player, whose exposure
            // depth and height drive the warning.
            if (EGame.i.getLocalPlayer() != null)
            {
                spriteTextManager.Draw(xstart, ystart, xrange, yrange);
				laserManager.Draw();
                exposureWarning.draw(xstart, ystart, xrange, yrange, EGame.i.getLocalPlayer().Exposurer.ExposureDepth(EGame.i.getLocalPlayer()), EGame.i.getLocalPlayer().pos.y);
            }
        }
	}

	public override void PostDrawEntities(int xstart, int ystart, int xrange, int yrange)
	{
	}

	/// <summary>
	/// Scans the width by height rectangle whose lower corner is (x,y); true only when every
	/// foreground tile is Empty, so a zero width or height returns true.
	/// </summary>
	public bool CheckForEmpty(int x, int y, int width, int height)
	{
		for (int ix = 0; ix < width; ix++)
		{
			for (int iy = 0; iy < height; iy++)
			{
				if (GetForeground(ix + x, iy + y) != TerrainType.Empty)
					return false;
			}
		}

		return true;
	}

	public void DebugSpawnChances(Vector2 pos)
	{
	}

	protected void SampleNeighbours(int x, int y)
	{
		sampleNeigh[0].x = x; sampleNeigh[0].y = y - 1;
		sampleNeigh[1].x = x + 1; sampleNeigh[1].y = y;
		sampleNeigh[2].x = x; sampleNeigh[2].y = y + 1;
		sampleNeigh[3].x = x - 1; sampleNeigh[3].y = y;
	}

	protected void SampleAllNeighbours(int x, int y)
	{
		sampleAllNeigh[0].x = x; sampleAllNeigh[0].y = y - 1;
		sampleAllNeigh[1].x = x + 1; sampleAllNeigh[1].y = y + 1;
		sampleAllNeigh[2].x = x + 1; sampleAllNeigh[2].y = y;
		sampleAllNeigh[3].x = x - 1; sampleAllNeigh[3].y = y + 1;
		sampleAllNeigh[4].x = x; sampleAllNeigh[4].y = y + 1;
		sampleAllNeigh[5].x = x + 1; sampleAllNeigh[5].y = y - 1;
		sampleAllNeigh[6].x = x - 1; sampleAllNeigh[6].y = y;
		sampleAllNeigh[7].x = x - 1; sampleAllNeigh[7].y = y - 1;
	}

	/// <summary>
	/// Square spawn area of side spawnSize.
	/// </summary>
	public bool CanSpawn(Vector2 position, int spawnSize, bool checkBackground)
	{
		return CanSpawn(position, new Vector2(spawnSize, spawnSize), checkBackground);
	}

	/// <summary>
	/// Position is truncated to int and the loop runs while the offset is below the size, so
	/// position (10.7, 20.2) with size (2,3) checks x 10..11 and y 20..22, and a size of 1.5 covers
	/// two tiles. Foreground must be empty or a system tile; the background, when checked, must be
	/// empty or natural.
	/// </summary>
	public bool CanSpawn(Vector2 position, Vector2 spawnSize, bool checkBackground)
	{
		for (int px = 0; px < spawnSize.x; px++)
		{
			for (int py = 0; py < spawnSize.y; py++)
			{
				int x = (int)position.x + px;
				int y = (int)position.y + py;

				if (GetForeground(x, y) != TerrainType.Empty)
					if (!TileRules.IsSystem(GetForeground(x, y)))
						return false;

				if (checkBackground)
					if (GetBackground(x, y) != TerrainType.Empty)
						if (!TileRules.IsNatural(GetBackground(x, y)))
							return false;
			}
		}

		return true;
	}

	public bool GetValidSpawn(ref Vector2 startPos, Vector2 spawnSize, bool checkBackground)
	{
		// The upper bounds are inclusive, so x equal to width passes this check.
		if (startPos.x < 0 || startPos.x > width || startPos.y < 0 || startPos.y > height)
			return false;

		float x = startPos.x;
		// Candidates start one spawn height below the given point.
		float y = startPos.y - spawnSize.y;

		// Ten candidates: five columns spaced by the spawn width and two rows per column, with the
		// row loop inside. Start (50,30) with size (2,2) tries (46,28), (46,30), (48,28) and so on
		// to (54,30).
		for (int px = -2; px < 3; px++)
		{
			for (int py = 0; py < 2; py++)
			{
				startPos.x = x + (px * spawnSize.x);
				startPos.y = y + (py * spawnSize.y);

				if (CanSpawn(startPos, spawnSize, checkBackground))
				{
					// On success startPos holds the accepted candidate; after a full failed search
					// it holds the last one tried, while an out-of-bounds start leaves it
					// unchanged.
					return true;
				}
			}
		}

		return false;
	}

	public bool CanPlace(PlaceableData data, int x, int y, out Point[] area, out Point[] fixture, out FixtureType fixtureType)
	{
		fixtureType = FixtureType.None;
		// The area array is sized from requiredArea before any check, so callers get a non-null
		// area even when placement fails.
		area = new Point[(int)(data.requiredArea.x * data.requiredArea.y)];
		fixture = null;

		if (!allowPlaceablePlacement)
			return false;

		// Only the anchor tile is bounds-checked and lock-checked; the rest of the footprint is
		// left to GetValidFixtureArea.
		if (x >= width || x < 0 || y >= height || y < 0)
			return false;
		
		if(IsPredefinedEventLocked(x, y))
			return false;

		FixtureType ft = data.fixtures;
		// Fixture flags are tried from the lowest of the eight bits upward; the first one that
		// yields a valid area is used and fills area and fixture.
		for (int i = 0; i < 8; i++)
		{
			FixtureType flag = (FixtureType)(1 << i);
			if ((ft & flag) == flag)
			{
				if (Placeable.GetValidFixtureArea(this, data, flag, x, y, ref area, ref fixture))
				{
					fixtureType = flag;
					break;
				}
			}
		}


		if (fixtureType == FixtureType.None)
		{
			return false;
		}

		return true;
	}

	public bool Place(PlaceableData data, int x, int y, bool flipped = false, bool makeScript = true, PlayerEntity placer = null)
	{
		Point[] area, fixture;
		FixtureType fixtureType;
		if (!CanPlace(data, x, y, out area, out fixture, out fixtureType))
			return false;
		
		// Placement fails when the factory returns no placeable.
		Placeable p = placeableFactory.Create(data, this, area, fixture, fixtureType, makeScript, null);
		if (p == null)
		{
			return false;
		}

		p.flipped = flipped;
		// The flip is set before the placeable joins the layer; the result is the layer's answer.
		return placeableLayer.AddPlaceable(p, false, placer);
	}
	
	public bool IsTileDamaged(int x, int y)
	{
		// A disabled tile counts as damaged; otherwise only Blast damage does.
		if(GetDisabled(x,y))
			return true;	
		if (map.tileHealther == null)
			return false;
		return map.tileHealther.GetDamageType(x, y) == TileDamageType.Blast;
	}
	
	public int GetTileHealth(int x, int y)
	{
		// 255 is returned when no health tracker exists yet.
		if (map.tileHealther == null)
			return 255;
		return map.tileHealther.GetHealth(x, y);
	}	
	
	/// <summary>
	/// A foreground tile must be editable and non-empty. A background tile must be editable,
	/// non-empty and have at least one empty background neighbour among its four edges.
	/// </summary>
	public bool CanDamageTile(bool foreground, TileDamageType damageType, int x, int y)
	{
		if (!allowTileRemove)
			return false;
		if (x >= width || x < 0 || y >= height || y < 0)
			return false;
		
		if(IsPredefinedEventLocked(x, y))
			return false;	
			
		if (foreground)
		{
			TerrainType t = GetForeground(x, y);
			if(!TileRules.IsEditable(t))
				return false;
			return !(GetForeground(x, y) == TerrainType.Empty);
		}
		else
		{
			TerrainType t = GetBackground(x, y);
			if(!TileRules.IsEditable(t))
				return false;
			if (GetBackground(x, y) == TerrainType.Empty)
				return false;
			SampleNeighbours(x, y);
			for (int i = 0; i < 4; i++)
			{
				if (GetBackground(sampleNeigh[i].x, sampleNeigh[i].y) == TerrainType.Empty)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// A neighbour's placeable blocks only if this tile is one of its fixture points, it is
	/// blocking and it is not fragile; Dig and DoDamageTile start with the same test.
	/// </summary>
	public bool HasPlaceableBlock(int x, int y)
	{
		SampleNeighbours(x, y);
		for (int i = 0; i < 4; i++)
		{
			Placeable place = placeableLayer.GetPlaceable(sampleNeigh[i]);
			if (place != null)
			{
				if (!place.IsPointFixture(x, y))
					continue;

				if (!place.IsBlocking())
					continue;

				if (place.GetFragile())
					continue;

				return true;
			}
		}
		return false;
	}

	public bool DoDamageTile(bool foreground, TileDamageType damageType, bool spawnResourceOnDeath, int damage, int x, int y, bool replicated = true, bool doBackgroundCheck = true)
	{
		bool IsConnected = gc.net.IsConnected;
		bool IsClient = gc.net.IsClient;

		SampleNeighbours(x, y);
		for (int i = 0; i < 4; i++)
		{
			Placeable place = placeableLayer.GetPlaceable(sampleNeigh[i]);
			if (place != null)
			{
				if (!place.IsPointFixture(x, y))
					continue;

				if (!place.IsBlocking())
					continue;

				if (place.GetFragile())
					continue;

				return false;
			}
		}


		// The tile on the chosen layer must be non-empty before any damage is applied.
		TerrainType t;
		if (foreground)
			t = GetForeground(x, y);
		else
			t = GetBackground(x, y);

		if (t == TerrainType.Empty)
			return false;

		// With the check on, damage needs both the dig and damage rules, including edge exposure
		// and event locks; with it off, only the simpler dig rule and editability apply.
		if (doBackgroundCheck)
		{
			if (!CanDig(foreground, x, y))
				return false;

			if (!CanDamageTile(foreground, damageType, x, y))
				return false;

			if (!TileRules.IsEditable(t))
				return false;
		}
		else
		{
			if (!CanDigNoBackgroundCheck(foreground, x, y))
				return false;

			if (!TileRules.IsEditable(t))
				return false;
		}


		// The health tracker is created on demand, so damage works before Ready runs.
		if (map.tileHealther == null)
			map.tileHealther = new TileHealth(this);
		bool changed = false;
		if (map.tileHealther.DamageTile(x, y, damageType, damage))
		{
			changed = true;

			if (damageType == TileDamageType.Blast)
			{
				// A blast that breaks a tile whose foreground is PlaceableTrigger or above
				// disables the tile instead of digging it and returns before anything is
				// replicated.
				if (GetForeground(x, y) >= TerrainType.PlaceableTrigger)
				{
					SetDisabled(x, y, true);
					return true;
				}
			}


			// The dig is local only, and resources drop only off the client; replication of the
			// break is handled below.
			Dig(foreground, (!IsClient && spawnResourceOnDeath), x, y, true, false);
		}

		if (IsConnected && replicated)
		{
			WorldNetChunk chunk = null;

			if (ENet.i.getWorldNetChunk(x, y, worldID, out chunk))
			{
				// The damage is sent first, and a dig follows only when the tile actually broke
				// here.
				chunk.DamageTile(foreground, damageType, spawnResourceOnDeath, x, y, damage);
			}


			if (changed && chunk != null)
			{
				chunk.DigTile(foreground, spawnResourceOnDeath, x, y);
			}
		}

		return changed;
	}

	public void DoRepairTile(int x, int y, int amount, bool replicated = true)
	{
		// Repair is replicated before the local repair and regardless of its outcome.
		if (gc.net.IsConnected && replicated)
		{
			WorldNetChunk chunk = null;

			if (ENet.i.getWorldNetChunk(x, y, worldID, out chunk))
			{
				chunk.RepairTile(x, y, amount);
			}
		}

		if (map.tileHealther == null)
			map.tileHealther = new TileHealth(this);
		// When the repair completes, the disabled flag is cleared and both layers are set again to
		// their current terrain.
		if (map.tileHealther.RepairTile(x, y, amount))
		{
			SetDisabled(x, y, false);
			SetForeground(x, y, GetForeground(x, y), false);
			SetBackground(x, y, GetBackground(x, y), false);
		}
	}

	public bool IsSolid(bool foreground, int x, int y)
	{
		if (foreground)
			return !(GetForeground(x, y) == TerrainType.Empty);
		// Background counts as solid only where the foreground is empty.
		if (GetForeground(x, y) != TerrainType.Empty)
			return false;
		return !(GetBackground(x, y) == TerrainType.Empty);
	}

	public bool IsTile(bool foreground, int x, int y)
	{
		TerrainType t = GetForeground(x, y);
		// A foreground type above PlaceableTrigger rules out both layers; a background query also
		// needs a non-empty background no higher than PlaceableTrigger.
		if (t > TerrainType.PlaceableTrigger)
			return false;
		if(foreground && t == TerrainType.Empty)
			return false;

		if (!foreground)
		{
			t = GetBackground(x, y);
			if (t > TerrainType.PlaceableTrigger)
				return false;
			if(t == TerrainType.Empty)
				return false;
		}

		return true;
	}

	public bool IsLaserPickBlocked(bool foreground, int x, int y)
	{
		TerrainType t = GetForeground(x, y);

		if(foreground)
		{
			if(t == TerrainType.Empty)
				return false;

			// In the foreground, empty tiles and system tiles other than PlaceableSolid let the
			// pick through.
			if(TileRules.IsSystem(t) && (t != TerrainType.PlaceableSolid))
				return false;
		}
		else
		{
			// For the background, an empty or system foreground defers to the background tile,
			// while any other foreground tile blocks.
			if(t == TerrainType.Empty || TileRules.IsSystem(t))
			{
				t = GetBackground(x, y);
				if(t == TerrainType.Empty || TileRules.IsSystem(t))
					return false;
			}
		}
		return true;
	}
    
	public bool IsLaserWeaponBlocked(bool foreground, int x, int y)
	{
		// Only the foreground is examined; empty tiles pass, and of the system tiles only
		// PlaceableSolid and PlaceableCollideB stop the laser.
		TerrainType t = GetForeground(x, y);

		if(t == TerrainType.Empty)
			return false;

		if(TileRules.IsSystem(t) && (t != TerrainType.PlaceableSolid && t != TerrainType.PlaceableCollideB))
			return false;

		return true;
	}

	public bool CanDig(bool foreground, int x, int y)
	{
		if (!allowTileRemove)
			return false;
		if (x >= width || x < 0 || y >= height || y < 0)
			return false;
		
		// Disabled tiles cannot be dug on either layer.
		if(GetDisabled(x, y))
			return false;

		if (foreground)
		{
			var f = GetForeground(x, y);
			return
				(f != TerrainType.Empty) ||
				TileRules.IsSystem(f);
		}
		else
		{
			// Background digging needs the foreground to be Empty, Formation or PlaceableTrigger,
			// plus an empty background on one of the four edges.
			if(GetForeground(x, y) != TerrainType.Empty && GetForeground(x, y) != TerrainType.Formation && GetForeground(x, y) != TerrainType.PlaceableTrigger)
			    return false;

			if (GetBackground(x, y) == TerrainType.Empty)
				return false;

			SampleNeighbours(x, y);
			for (int i = 0; i < 4; i++)
			{
				if (GetBackground(sampleNeigh[i].x, sampleNeigh[i].y) == TerrainType.Empty)
				{
					return true;
				}
			}
		}

		return false;

	}
	
	/// <summary>
	/// Same bounds and disabled checks as CanDig, but the background only needs an empty foreground
	/// and a non-empty background, with no edge test.
	/// </summary>
	public bool CanDigNoBackgroundCheck(bool foreground, int x, int y)
	{
		if (!allowTileRemove)
			return false;
		if (x >= width || x < 0 || y >= height || y < 0)
			return false;
		
		
		if(GetDisabled(x, y))
			return false;

		if (foreground)
		{
			return (GetForeground(x, y) != TerrainType.Empty);
		}
		else
		{
			if (GetForeground(x, y) != TerrainType.Empty)
				return false;

			if (GetBackground(x, y) == TerrainType.Empty)
				return false;
			
			return true;
		}
	}

	public bool Dig(bool foreground, bool spawnResourceItem, int x, int y, bool fireEvent = true, bool replicated = true)
	{
		if (foreground && !TileRules.IsEditable(GetForeground(x, y)))
			return false;

		if (!foreground && !TileRules.IsEditable(GetBackground(x, y)))
			return false;

		// Fragile blocking placeables fixed to this tile do not stop the dig; they are collected
		// and removed after the tile is cleared, while a non-fragile blocking one aborts it.
		List<Placeable> fragPlaceables = new List<Placeable>();
		SampleNeighbours(x, y);
		for (int i = 0; i < 4; i++)
		{
			Placeable place = placeableLayer.GetPlaceable(sampleNeigh[i]);
			if (place != null)
			{
				if (!place.IsPointFixture(x, y))
					continue;

				if (!place.IsBlocking())
					continue;

				if (place.GetFragile())
				{
					fragPlaceables.Add(place);
					continue;
				}
				
				return false;
			}
		}

		if (!CanDig(foreground, x, y))
			return false;

		// The dig is sent to the chunk before the local change, once CanDig has passed.
		if (gc.net.IsConnected && replicated)
		{
			WorldNetChunk chunk = null;

			if (ENet.i.getWorldNetChunk(x, y, worldID, out chunk))
			{
				chunk.DigTile(foreground, spawnResourceItem, x, y);
			}
		}

		// The terrain type is read before clearing so the resource item can be named after it.
		TerrainType t = TerrainType.Empty;
		if (foreground)
			t = GetForeground(x, y);
		else
			t = GetBackground(x, y);

		if (foreground)
			SetForeground(x, y, TerrainType.Empty, false);
		else
			SetBackground(x, y, TerrainType.Empty, false);

		if (map.tileHealther == null)
			map.tileHealther = new TileHealth(this);
		map.tileHealther.ClearDamage(x, y);
		// Unlike PlaySound, this plays whether or not this world is current and is not broadcast.
		gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("a2c67ea9-11e8-4cac-a52f-c22c3a5fc99f"), new Vector2((float)x, (float)y));

		if (spawnResourceItem && !gc.net.IsClient)
			WorldItem.CreateWorldItem(x, y, this, new Item() { TangibleGUID = f.S.A.jn(-1639531313) + t.ToString().ToLower() });

		if (!gc.net.IsClient)
		{
			for (int i = 0; i < fragPlaceables.Count; i++)
			{
				placeableLayer.RemovePlaceable(fragPlaceables[i]);
			}
		}

		// Neighbour State updates and the change event run last, after the tile is empty.
		OnDigTile(foreground, x, y, fireEvent);

		return true;
	}

	public bool CanFill(bool foreground, int x, int y, TerrainType terrainType)
	{
		if (!allowTilePlacement)
			return false;
		if (x >= width || x < 0 || y >= height || y < 0)
			return false;
		
		if(IsPredefinedEventLocked(x, y))
			return false;	

		if (foreground)
		{
			// A blocking placeable on the tile stops a foreground fill; non-blocking ones are
			// removed by Fill.
			Placeable p = placeableLayer.GetPlaceable(new Point(x, y));
			if(p != null)
			{
				if(p.IsBlocking())
					return false;
			}

			if(GetForeground(x,y) != TerrainType.Empty) 
				return false;
			// A background tile behind an empty foreground always supports a fill; otherwise a
			// visible non-system foreground edge neighbour is needed.
			if(GetBackground(x,y) != TerrainType.Empty) 
				return true;

			SampleNeighbours(x,y);
			for(int i=0;i<4;i++)
			{
				TerrainType t = GetForeground(sampleNeigh[i].x,sampleNeigh[i].y);
				if(TileRules.IsVisible(t) && !TileRules.IsSystem(t))
					return true;
			}
			return false;

		}
		else
		{
			// Over a platform, the background may be filled only if it is empty, with no neighbour
			// test.
			if (TileRules.IsPlatform(GetForeground(x, y)))
			{
				if (GetBackground(x, y) == TerrainType.Empty)
					return true;
				else
					return false;
			}


			if (GetBackground(x, y) != TerrainType.Empty)
				return false;

			// An empty background needs a visible non-system tile on either layer of one of its
			// four edge neighbours.
			SampleNeighbours(x, y);
			for (int i = 0; i < 4; i++)
			{
				TerrainType t = GetForeground(sampleNeigh[i].x, sampleNeigh[i].y);
				TerrainType bg = GetBackground(sampleNeigh[i].x, sampleNeigh[i].y);
				if (TileRules.IsVisible(t) && !TileRules.IsSystem(t))
					return true;
				else if (TileRules.IsVisible(bg) && !TileRules.IsSystem(bg))
					return true;
			}
			return false;
		}
	}

	public bool Fill(bool foreground, int x, int y, TerrainType terrainType, bool fireEvent = true)
	{
		if (!CanFill(foreground, x, y, terrainType))
			return false;

		Placeable place = GetPlaceable(x, y);
		if (place != null)
		{
			if (!place.IsBlocking())//any non-blocking here will be erased (but don't replicate as we change server tiles which will do the job for us
				placeableLayer.RemovePlaceable(place, true, false);
		}

		// Fill does not replicate; it changes local terrain and fires the fill event.
		if (foreground)
			SetForeground(x, y, terrainType, false);
		else
			SetBackground(x, y, terrainType, false);

		
		OnFillTile(foreground, x, y, fireEvent);
		
		return true;
	}

	public bool BackgroundBomb(bool spawnResourceItem, int x, int y, bool replicated = true)
	{
		//This is for megabomb - it doesn't respect protection
		bool IsConnected = gc.net.IsConnected;
		bool IsClient = gc.net.IsClient;


		if (!allowTileRemove)
			return false;
		// Any blocking placeable fixed to the tile stops the bomb, fragile ones included.
		SampleNeighbours(x, y);
		for (int i = 0; i < 4; i++)
		{
			Placeable place = placeableLayer.GetPlaceable(sampleNeigh[i]);
			if (place != null)
			{
				if (!place.IsPointFixture(x, y))
					continue;

				if (!place.IsBlocking())
					continue;

				return false;
			}
		}

		if (x >= width || x < 0 || y >= height || y < 0)
			return false;
		
		
		if(GetDisabled(x, y))
			return false;

		// Only the background is cleared; the foreground, edge exposure and event locks are not
		// checked, and no dig event fires.
		TerrainType t = GetBackground(x, y);

		if (!TileRules.IsEditable(t))
			return false;

		if (IsConnected && replicated)
		{
			WorldNetChunk chunk = null;

			if (ENet.i.getWorldNetChunk(x, y, worldID, out chunk))
			{
				chunk.DigTile(false, spawnResourceItem, x, y);
			}
		}

		TerrainType destroyed = TerrainType.Empty;
		destroyed = GetBackground(x, y);


		SetBackground(x, y, TerrainType.Empty, false);
		if (map.tileHealther == null)
			map.tileHealther = new TileHealth(this);
		map.tileHealther.ClearDamage(x, y);

		gc.system.sound.Play(EGame.i.getDatabase().getTangible<SoundData>("a2c67ea9-11e8-4cac-a52f-c22c3a5fc99f"), new Vector2((float)x, (float)y));

		if (spawnResourceItem && !IsClient)
			WorldItem.CreateWorldItem(x, y, this, new Item() { TangibleGUID = f.S.A.jn(-1639531313) + destroyed.ToString().ToLower() });

		return true;
		
	}

}

/// <summary>
/// Read by loadLevel and OnPreLoaded; the empty list defaults make OnPreLoaded skip events and
/// unaffected tiles, and sky defaults to on.
/// </summary>
public class EdgeDynamicWorldSettings : EdgeWorldSettings
{
	public bool disabledPowergrid;
	public bool sky = true;
	public bool locked;
	public int seed;
	public FormationManager formationManager;
	public PlaceableLayerDefine createdLayer = new PlaceableLayerDefine();
	public List<PredefinedEventDefinition> predefinedEvents = new List<PredefinedEventDefinition>();
	public List<Point> tilesUnaffected = new List<Point>();
}
