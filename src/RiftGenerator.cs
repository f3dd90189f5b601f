/*
 * Spawns rifts near players on a timer in the overworld, and keeps its own list of the rifts it
 * started. At build time the constructor sorts the database's overworld rift definitions into one
 * list per biome. Each heartbeat, Update rolls a chance that grows after every miss, picks random
 * points 100 to 200 units from a randomly ordered entity, sorts each point into cave or sky and
 * top or bottom against its planetoid, asks getRandomSpawner for a definition that fits, then
 * checks space and floor before asking the rift manager to create the rift. Rifts leave the list
 * through their end event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RiftGenerator
{
	public const float SpawnHeartBeat = 45f;
	public const float SpawnChance = 80f;
	public const int MaxActiveRiftsPerServer = 10;
	public const int adjustmentPerFailure = 5;
	public const float NearSpawnRange = 100f;
	public const float FarSpawnRange = 200f;
	/// <summary>
	/// Grows by 5 after each heartbeat that skips spawning and drops back to 0 once a spawn is
	/// tried, so that skips grow less likely.
	/// </summary>
	private int currentChanceAdjustment;
	private EdgeOverworld overworld;
	private List<Rift> activeRifts = new List<Rift>();
	/// <summary>
	/// One list of rift definitions per biome, indexed by the biome's integer value.
	/// </summary>
	private List<RiftData>[] spawners;
	private static System.Random random = new System.Random();
	private Timer updateTimer = new Timer(45.0);
	public RiftGenerator(EdgeOverworld overworld)
	{
		this.overworld = overworld;
		// Seven slots, so every spawnBiome value must be below 7 or the Add in the loop below
		// throws.
		this.spawners = new List<RiftData>[7];
		for (int i = 0; i < this.spawners.Length; i++)
		{
			this.spawners[i] = new List<RiftData>();
		}
		List<RiftData> tangibles = overworld.database.getTangibles<RiftData>();
		foreach (RiftData current in tangibles)
		{
			if (!current.spawnOverworld)
			{
				continue;
			}
			int biome = (int)current.spawnBiome;
			this.spawners[biome].Add(current);
		}
	}
	/// <summary>
	/// Returns the first rift definition for the biome that passes every test below, after Shuffle
	/// runs on the biome list, or null when none passes or the biome has no definitions.
	/// </summary>
	private RiftData getRandomSpawner(bool day, Biome biome, SpawnRule rule)
	{
		List<RiftData> list = this.spawners[(int)biome];
		list.Shuffle<RiftData>();
		for (int i = 0; i < list.Count; i++)
		{
			RiftData riftData = list[i];
			bool flag = true;
			foreach (PlaceableRequirement current in riftData.placeableRequirements)
			{
				List<Placeable> placeables = this.overworld.placeableLayer.GetPlaceables(current.placeableGUID);
				// The placed count must lie within min and max, both inclusive; one failing
				// requirement rejects the whole definition.
				if (placeables.Count >= current.min && placeables.Count <= current.max)
				{
					continue;
				}
				flag = false;
				break;
			}
			if (!flag)
			{
				continue;
			}
			// A definition tied to an NPC is skipped while that NPC is registered or while one of
			// this generator's rifts already uses the same definition.
			if (riftData.npcGUID != string.Empty)
			{
				NPC registeredNPCByGUID = this.overworld.npcManager.GetRegisteredNPCByGUID(riftData.npcGUID);
				if (registeredNPCByGUID != null)
				{
					continue;
				}
				for (int j = 0; j < this.activeRifts.Count; j++)
				{
					if (this.activeRifts[j].riftData.guid == riftData.guid)
					{
						flag = false;
						break;
					}
				}
				if (!flag)
				{
					continue;
				}
			}
			// A definition tied to a global schematic is skipped once the world holds that
			// schematic, or while a rift of the same definition is active; an unknown schematic
			// GUID skips both tests.
			if (riftData.globalSchematic != string.Empty)
			{
				SchematicData tangible = EGame.i.getDatabase().getTangible<SchematicData>(riftData.globalSchematic);
				if (tangible != null)
				{
					if (this.overworld.globalSchematics.Contains(tangible))
					{
						continue;
					}
					for (int k = 0; k < this.activeRifts.Count; k++)
					{
						if (this.activeRifts[k].riftData.guid == riftData.guid)
						{
							flag = false;
							break;
						}
					}
					if (!flag)
					{
						continue;
					}
				}
			}
			// Each location flag that is set rejects any definition that does not allow it, and
			// day or night is checked the same way.
			if (!riftData.spawnSky && rule.IsFlagSet(SpawnRule.Sky))
			{
				continue;
			}
			if (!riftData.spawnTop && rule.IsFlagSet(SpawnRule.Top))
			{
				continue;
			}
			if (!riftData.spawnDay && day)
			{
				continue;
			}
			if (!riftData.spawnNight && !day)
			{
				continue;
			}
			if (!riftData.spawnCave && rule.IsFlagSet(SpawnRule.Cave))
			{
				continue;
			}
			if (!riftData.spawnBottom && rule.IsFlagSet(SpawnRule.Bottom))
			{
				continue;
			}
			return riftData;
		}
		return null;
	}
	private bool ValidateRiftLocation(RiftData rift, int x, int y)
	{
		for (int i = -6; i < 6; i++)
		{
			for (int j = -6; j < 6; j++)
			{
				int x2 = x + j;
				int y2 = y + i;
				TerrainType foreground = this.overworld.GetForeground(x2, y2);
				if (!TileRules.IsNatural(foreground) || foreground != TerrainType.Empty)
				{
					return false;
				}
			}
		}
		for (int k = -6; k < 6; k++)
		{
			int x3 = x + k;
			TerrainType foreground2 = this.overworld.GetForeground(x3, y + 7);
			if (!TileRules.IsNatural(foreground2) || foreground2 != TerrainType.Empty)
			{
				return false;
			}
		}
		return true;
	}
	public void Update()
	{
		if (!this.updateTimer.expired())
		{
			return;
		}
		this.updateTimer.reset();
		// Spawning stops while more than 10 tracked rifts are active.
		if (this.activeRifts.Count > 10)
		{
			return;
		}
		List<Entity> allEntityByID = this.overworld.GetAllEntityByID(2);
		if (allEntityByID.Count == 0)
		{
			return;
		}
		// A roll in 0..99 below 80 minus the adjustment skips this heartbeat; the first heartbeat
		// skips on rolls 0..79 (80%), the next on 0..74, and after 16 skips in a row the threshold
		// is 0 and a spawn is always tried.
		if (80f - (float)this.currentChanceAdjustment > (float)RiftGenerator.random.Next(0, 100))
		{
			this.currentChanceAdjustment += 5;
			return;
		}
		this.currentChanceAdjustment = 0;
		allEntityByID.Shuffle<Entity>();
		foreach (Entity entity in allEntityByID)
		{
			Vector2 zero = Vector2.zero;
			// Each entity gets up to 100 candidate points before the loop moves on to the next
			// entity.
			int num = 100;
			bool spawned = false;
			while (num != 0)
			{
				num--;
				zero = entity.pos + RiftGenerator.random.Direction() * RiftGenerator.random.Range(100f, 200f);
				// Points within 100 units of any world edge are thrown away.
				if (zero.y < 100f || zero.y > (float)this.overworld.height - 100f || zero.x < 100f || zero.x > (float)this.overworld.width - 100f)
				{
					continue;
				}
				SpawnRule spawnRule = SpawnRule.None;
				// A point with no magnetosphere or no planetoid under it cannot be classified and
				// is skipped.
				Planetoid planetoid = this.overworld.magnetosphere != null ? this.overworld.magnetosphere.getPlanetoid((int)zero.x, (int)zero.y) : null;
				if (planetoid == null)
				{
					continue;
				}
				// Inside the planetoid polygon counts as Cave and outside as Sky; a y below the
				// polygon's middle y adds Bottom, any other y adds Top.
				if (planetoid.getPolygon().PointInside(zero))
				{
					spawnRule |= SpawnRule.Cave;
				}
				else
				{
					spawnRule |= SpawnRule.Sky;
				}
				if (planetoid.getPolygon().middle.y > zero.y)
				{
					spawnRule |= SpawnRule.Bottom;
				}
				else
				{
					spawnRule |= SpawnRule.Top;
				}
				Biome biome = this.overworld.GetBiome((int)zero.x, (int)zero.y);
				RiftData randomSpawner = this.getRandomSpawner(this.overworld.IsDaytime(), biome, spawnRule);
				// With no fitting definition for this biome, time and position, the remaining
				// attempts for this entity are dropped.
				if (randomSpawner == null)
				{
					break;
				}
				if (!this.validateSpace(this.overworld, 5f, zero))
				{
					continue;
				}
				// findFloor moves the point along increasing y until it finds a solid row, so the
				// rift is created at the moved point.
				if (!this.findFloor(this.overworld, 5, ref zero))
				{
					continue;
				}
				if (this.overworld.riftManager.getRift(zero.x, zero.y) != null)
				{
					continue;
				}
				Rift rift = this.overworld.riftManager.CreateRift(randomSpawner.guid, (ushort)zero.x, (ushort)zero.y);
				if (rift != null)
				{
					this.activeRifts.Add(rift);
					rift.onRiftEnded += new OnRiftEnded(this.onRiftRemoved);
				}
				// spawned is set even when CreateRift returns null, so each heartbeat makes at
				// most one creation call.
				spawned = true;
				break;
			}
			if (spawned)
			{
				break;
			}
		}
	}
	/// <summary>
	/// Tracks a rift created elsewhere, so it counts toward the active limit and the definition
	/// checks until it ends.
	/// </summary>
	public void ChainAdd(Rift rift)
	{
		if (rift != null)
		{
			this.activeRifts.Add(rift);
			rift.onRiftEnded += new OnRiftEnded(this.onRiftRemoved);
		}
	}
	/// <summary>
	/// Handler for a rift's end event, which drops the rift from the active list whatever the
	/// outcome.
	/// </summary>
	public void onRiftRemoved(Rift rift, bool win)
	{
		this.activeRifts.Remove(rift);
	}
	/// <summary>
	/// Checks a spawnSize by spawnSize block whose corner is the truncated position; a 5f size
	/// covers offsets 0 to 4 on each axis, and any foreground tile or a background at or above
	/// StructureDirt fails it.
	/// </summary>
	private bool validateSpace(EdgeDynamicWorld world, float spawnSize, Vector2 position)
	{
		for (int i = 0; i < (int)spawnSize; i++)
		{
			for (int j = 0; j < (int)spawnSize; j++)
			{
				int x = (int)position.x + i;
				int y = (int)position.y + j;
				if (world.GetForeground(x, y) != TerrainType.Empty)
				{
					return false;
				}
				if (world.GetBackground(x, y) >= TerrainType.StructureDirt)
				{
					return false;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Steps position.y up by 1 until every tile from x to x+size-1 in the row size below
	/// position.y is non-empty; a point at y=40 with size 5 first tests row 45, and it gives up
	/// after 300 steps.
	/// </summary>
	private bool findFloor(EdgeDynamicWorld world, int size, ref Vector2 position)
	{
		int num = 300;
		while (num > 0)
		{
			num--;
			bool flag = true;
			for (int i = 0; i < size; i++)
			{
				if (world.GetForeground((int)position.x + i, (int)position.y + size) == TerrainType.Empty)
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				return true;
			}
			position.y += 1f;
		}
		return false;
	}
}
