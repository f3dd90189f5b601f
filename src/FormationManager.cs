/*
 * Runs server-side placement of procedural plant formations on a grid of 64-by-64-tile sectors.
 * Setup samples a growth pattern to fill each sector's queue of candidate points, and it sorts
 * formation definitions into weighted tables by biome, spawn type and fixture slot. World
 * generation goes through each queue once. Later, OnWakeSector turns a sector's remaining points
 * into timed seeds, plants the seeds whose delay has passed, and puts failed points back in the
 * queue. Planted formations register every tile they cover here, so damage and growth requests at
 * any tile can find the FormationHost of the owning placeable.
 */
using System;
using System.Collections.Generic;

public class FormationManager
{
	//World data
	private PlaceableData formationPlaceableData;
	/// <summary>
	/// Keyed by sector hash. Each queue holds the point hashes still waiting to receive a
	/// formation, and a point that fails to plant is enqueued again.
	/// </summary>
	private Dictionary<int, Queue<int>> sectorValidPoints = new Dictionary<int, Queue<int>>();

	//Sector tracking
	private Dictionary<int, List<FormationSeed>> activeSeeding = new Dictionary<int, List<FormationSeed>>();

	//Tile tracking
	private Dictionary<int, FormationTile> registeredFormationTiles = new Dictionary<int, FormationTile>();

	//Procedural generation
	private WeightedTable<FormationData>[, ,] formationsByFixture = new WeightedTable<FormationData>[7, 4, 8];
	private Random rand = new Random();
	/// <summary>
	/// A seed waits this many seconds past its scheduled time before a wake plants it. Scheduling
	/// also spreads seed times by half this value on either side of the wake time.
	/// </summary>
	private static float FORMATION_SEED_TIME = 20f;
	private static int FORMATION_SEED_PER_WAKE = 200;
	private static float FORMATION_GROW_TIME = 200f;

	#region setup
	public void Setup(int seed, int width, int height)
	{
		// Only the server, meaning a network object that is not a client, generates formations.
		// Elsewhere the tables and queues stay empty.
		if (gc.net == null || gc.net.IsClient)
			return;

		this.formationPlaceableData = EGame.i.getDatabase().getTangible<PlaceableData>("{PL1639554804}");

		GrowthPattern growth = new GrowthPattern();
		growth.Setup(seed);

		int valid = 0;
		// Integer division drops partial sectors: a width of 200 gives three sector columns,
		// covering tiles 0 to 191.
		for (int sectorWidth = 0; sectorWidth < width / 64; sectorWidth++)
			for (int sectorHeight = 0; sectorHeight < height / 64; sectorHeight++)
			{
				int point = EdgeWorld.GetPointHash((ushort)sectorWidth, (ushort)sectorHeight);
				Queue<int> validPoints = new Queue<int>();
				this.sectorValidPoints.Add(point, validPoints);

				for (int i = 0; i < 64; i++)
					for (int j = 0; j < 64; j++)
						if (growth.Sample(sectorWidth * 64 + i, sectorHeight * 64 + j, 0f))
						{
							validPoints.Enqueue(EdgeWorld.GetPointHash((ushort)(sectorWidth * 64 + i), (ushort)(sectorHeight * 64 + j)));
							valid++;
						}
			}

		for (int biome = 0; biome < 7; biome++)
			for (int spawnType = 0; spawnType < 4; spawnType++)
				for (int formationType = 0; formationType < 8; formationType++)
					this.formationsByFixture[biome, spawnType, formationType] = new WeightedTable<FormationData>(32);

		List<FormationData> data = EGame.i.getDatabase().getTangibles<FormationData>();
		for (int i = 0; i < data.Count; i++)
		{
			// A definition with neither flag set stays Undefined and is still filed under that
			// spawn-type index.
			FormationSpawnType spawnType = FormationSpawnType.Undefined;
			if (data[i].spawnInside && data[i].spawnOutside)
				spawnType = FormationSpawnType.InsideAndOutside;
			else if (!data[i].spawnInside && data[i].spawnOutside)
				spawnType = FormationSpawnType.Outside;
			else if (data[i].spawnInside && !data[i].spawnOutside)
				spawnType = FormationSpawnType.Inside;

			// Trees and static plants go to fixture slot 1, and vines and ceiling pieces go to
			// slot 2. Other formation types are not added to any table.
			switch (data[i].formationType)
			{
				case FormationType.Trees:
				case FormationType.StaticPlants:
					this.formationsByFixture[(int)data[i].biome, (int)spawnType, 1].AddEntry(data[i], (int)data[i].spawnWeight);
					break;

				case FormationType.Vines:
				case FormationType.StaticCeiling:
					this.formationsByFixture[(int)data[i].biome, (int)spawnType, 2].AddEntry(data[i], (int)data[i].spawnWeight);
					break;
			}
		}

		UnityEngine.Debug.Log("formation valid points: " + valid);
	}

	public FormationData GetRandomFormationData(Biome biome, bool inside, FixtureTypeIndex fixture)
	{
		// Starts from spawn type index 0 when inside and 1 otherwise. When the combined bucket has
		// entries, it is chosen instead half of the time.
		FormationSpawnType spawnType = (FormationSpawnType)(inside ? 0 : 1);

		if (this.formationsByFixture[(int)biome, (int)FormationSpawnType.InsideAndOutside, (int)fixture].entriesUsed != 0 && this.rand.NextDouble() > 0.5)
			spawnType = FormationSpawnType.InsideAndOutside;

		WeightedTable<FormationData> choices = this.formationsByFixture[(int)biome, (int)spawnType, (int)fixture];
		// Returns null when the chosen bucket is empty, even if another bucket for the same biome
		// and fixture has entries.
		if (choices.entriesUsed == 0)
			return null;

		return choices.Get();
	}
	#endregion

	/// <summary>
	/// Looks up the hit tile in the registered tile map to reach the anchor placeable, then passes
	/// the tile's index so the host knows which part was struck. Tiles that are not tracked, and
	/// placeables that are missing or have no host, are ignored.
	/// </summary>
	public void DamageFormation(int x, int y, EdgeDynamicWorld world, int amount, int sawModifier, Humanoid owner = null)
	{
		int formationPoint = new Point(x, y).GetHash();

		FormationTile tile = GetFormationTile(formationPoint);
		if (tile == null)
			return;

		Placeable placeable = world.placeableLayer.GetPlaceable(tile.placeablePoint);
		if (placeable == null)
			return;

		FormationHost host = placeable.script as FormationHost;
		if (host == null)
			return;

		host.ReceiveFormationDamage(x, y, tile.index, amount, owner);
	}

	public void ForceGrow(int x, int y, EdgeDynamicWorld world, int amount)
	{
		int formationPoint = new Point(x, y).GetHash();

		FormationTile tile = GetFormationTile(formationPoint);
		if (tile == null)
			return;

		Placeable placeable = world.placeableLayer.GetPlaceable(tile.placeablePoint);
		if (placeable == null)
			return;

		FormationHost host = placeable.script as FormationHost;
		if (host == null)
			return;

		// Scales the amount by frame time. At 60 frames per second, an amount of 10 adds about
		// 0.17 per call.
		host.ForceGrow(UnityEngine.Time.deltaTime * amount);
	}

	public void ForcePlant(int x, int y, EdgeDynamicWorld world, string formationGUID)
	{
		// Unlike damage and growth, this takes the placeable's own point, not any tile it covers.
		int placeablePoint = new Point(x, y).GetHash();

		Placeable placeable = world.placeableLayer.GetPlaceable(placeablePoint);
		if (placeable == null)
			return;

		FormationHost host = placeable.script as FormationHost;
		if (host == null)
			return;

		host.ForcePlant(EGame.i.getDatabase().getTangible<FormationData>(formationGUID));
	}

	#region Tile Tracking
	public FormationTile GetFormationTile(int x, int y) { return GetFormationTile(EdgeWorld.GetPointHash((ushort)x, (ushort)y)); }
	public FormationTile GetFormationTile(int tilePoint)
	{
		FormationTile tile = null;
		if (this.registeredFormationTiles.TryGetValue(tilePoint, out tile))
			return tile;

		return null;
	}

	/// <summary>
	/// Registering a tile that is already known updates its owner point and index in place.
	/// </summary>
	public void RegisterFormationTile(int tilePoint, Point placeablePoint, int index)
	{
		FormationTile tile = null;
		if (this.registeredFormationTiles.TryGetValue(tilePoint, out tile))
		{
			tile.placeablePoint = placeablePoint;
			tile.index = index;
		}
		else
		{
			this.registeredFormationTiles.Add(tilePoint, new FormationTile
			{
				placeablePoint = placeablePoint,
				index = index
			});
		}
	}

	public void UnregisterFormationTile(int tilePoint)
	{
		if (!this.registeredFormationTiles.ContainsKey(tilePoint))
			return;

		this.registeredFormationTiles.Remove(tilePoint);
	}
	#endregion

	#region world creation
	public void InitialGeneration(WorldGenerator generator)
	{
		Random generatorRand = new Random(generator.RandomSeed);

		ushort x;
		ushort y = 0;

		foreach (Queue<int> validPoints in this.sectorValidPoints.Values)
		{
			int points = validPoints.Count;
			// The loop is bounded by the starting count, so points re-enqueued after a failed
			// attempt are not retried in the same pass and stay queued for later wakes.
			for (int i = 0; i < points; i++)
			{
				if (validPoints.Count == 0)
					break;

				int point = validPoints.Dequeue();
				EdgeWorld.GetPointHash(point, out x, out y);

				// Generated formations get a seed value between 0 and 1, not a game clock time.
				float timeSeeded = generatorRand.Range(0f, 1f);
				if (!GenerateValidateAndPlant(generator, timeSeeded, new Point(x, y)))
					validPoints.Enqueue(point);
			}
		}
	}

	public void ReturnSectorValidPoint(int point)
	{
		if (gc.net == null || gc.net.IsClient)
			return;

		ushort x;
		ushort y = 0;

		EdgeWorld.GetPointHash(point, out x, out y);

		// For example, point (130, 70) falls in sector (2, 1). A point outside the sectors created
		// in Setup makes the dictionary indexer throw.
		ushort sectorWidth = (ushort)(x / 64);
		ushort sectorHeight = (ushort)(y / 64);
		int sectorID = EdgeWorld.GetPointHash(sectorWidth, sectorHeight);

		this.sectorValidPoints[sectorID].Enqueue(point);
	}
	#endregion

	public void OnWakeSector(int sectorID, EdgeDynamicWorld world)
	{
		if (gc.net == null || gc.net.IsClient)
			return;

		ushort x;
		ushort y = 0;

		EdgeWorld.GetPointHash(sectorID, out x, out y);

		List<FormationSeed> sectorActiveSeeding = null;
		Queue<int> sectorValidPoints = null;

		// A sector not created in Setup has no candidates and is ignored.
		if (!this.sectorValidPoints.TryGetValue(sectorID, out sectorValidPoints))
			return;

		// An existing seed list means this is a follow-up wake, so any seed whose delay has
		// elapsed is settled.
		if (this.activeSeeding.TryGetValue(sectorID, out sectorActiveSeeding))
		{
			List<FormationSeed> removed = new List<FormationSeed>();
			for (int i = 0; i < sectorActiveSeeding.Count; i++)
			{
				// If a seed is timed at 95, it is planted on the first wake after the clock passes
				// 115.
				if (sectorActiveSeeding[i].timeSeeded + FORMATION_SEED_TIME < gc.system.Time)
				{
					if (!ValidateAndPlant(world, sectorActiveSeeding[i].timeSeeded, sectorActiveSeeding[i].point))
						sectorValidPoints.Enqueue(sectorActiveSeeding[i].point.GetHash());

					removed.Add(sectorActiveSeeding[i]);
				}
			}

			// Removal waits until after the loop so indices stay valid while iterating.
			sectorActiveSeeding.RemoveAll(i => removed.Contains(i));
			// Dropping the empty list lets the next wake schedule the sector's remaining queued
			// points again.
			if (sectorActiveSeeding.Count == 0)
				this.activeSeeding.Remove(sectorID);
		}
		//else parse it into active
		else
		{
			sectorActiveSeeding = new List<FormationSeed>();
			this.activeSeeding.Add(sectorID, sectorActiveSeeding);

			// Drains the whole queue. Points already occupied by a placeable are dropped rather
			// than requeued.
			while (sectorValidPoints.Count != 0)
			{
				int point = sectorValidPoints.Dequeue();
				if (world.placeableLayer.GetPlaceable(point) != null)
					continue;

				ushort pointX;
				ushort pointY = 0;

				EdgeWorld.GetPointHash(point, out pointX, out pointY);

				// With the clock at 100, seed times fall between 90 and 110, which spreads
				// planting across several wakes.
				sectorActiveSeeding.Add(new FormationSeed
				{
					timeSeeded = gc.system.Time + rand.Range(-FORMATION_SEED_TIME, FORMATION_SEED_TIME) * 0.5f,
					point = new Point(pointX, pointY)
				});
			}
		}
	}

	/// <summary>
	/// Places the formation placeable, then gives its host the four neighbouring foreground types,
	/// the biome, the background state and the time since seeding. The result of SetupGrowth
	/// decides success.
	/// </summary>
	private bool ValidateAndPlant(EdgeDynamicWorld world, double timeSeeded, Point point)
	{
		if (world.Place(formationPlaceableData, point.x, point.y, false, true))
		{
			Placeable placeable = world.placeableLayer.GetPlaceable(point);
			if (placeable == null)
				return false;

			TerrainType up = world.GetForeground(point.x, point.y - 1);
			TerrainType right = world.GetForeground(point.x + 1, point.y);
			TerrainType bottom = world.GetForeground(point.x, point.y + 1);
			TerrainType left = world.GetForeground(point.x - 1, point.y);
			Biome biome = world.GetBiome(point.x, point.y);
			bool backgroundFilled = world.GetBackground(point.x, point.y) != TerrainType.Empty;
			return ((FormationHost)(placeable.script)).SetupGrowth(world, point.x, point.y, this, false, (float)(gc.system.Time - timeSeeded), biome, backgroundFilled, up, right, bottom, left);
		}

		return false;
	}

	/// <summary>
	/// The generation-time version of planting. It reads the generator's terrain array, rejects
	/// tiles with solid foreground, and passes the raw seed value with the generation flag set.
	/// </summary>
	private bool GenerateValidateAndPlant(WorldGenerator generator, double timeSeeded, Point point)
	{
		Tile terrain = generator.terrain[point.y, point.x];
		if (terrain.foreground != TerrainType.Empty)
			return false;

		Placeable placeable = generator.AddPlaceable(this.formationPlaceableData, point, false);
		if (placeable == null)
			return false;

		TerrainType up = generator.GetForeground(point.x, point.y - 1);
		TerrainType right = generator.GetForeground(point.x + 1, point.y);
		TerrainType bottom = generator.GetForeground(point.x, point.y + 1);
		TerrainType left = generator.GetForeground(point.x - 1, point.y);
		Biome biome = generator.GetBiome(point.x, point.y);
		bool backgroundFilled = generator.GetBackground(point.x, point.y) != TerrainType.Empty;
		return ((FormationHost)(placeable.script)).SetupGrowth(generator.generationWorld, point.x, point.y, this, true, (float)timeSeeded, biome, backgroundFilled, up, right, bottom, left);
	}
}

/// <summary>
/// A pending plant at one point, timed against the game clock.
/// </summary>
public class FormationSeed
{
	public double timeSeeded;
	public Point point;
}
