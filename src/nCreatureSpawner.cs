/*
 * Keeps creature spawn sectors of 32 by 32 units awake around given points.
 * UpdatePlayerIntersectSector wakes or refreshes the 3 by 3 block of sectors around a point. Awake
 * sectors are kept both in a dictionary keyed by point hash and in a linked list. Update ticks
 * every listed sector and puts to sleep any sector not refreshed within 5 seconds. Spawn data is
 * grouped by biome at construction and passed to each sector when it wakes.
 */
using UnityEngine;
using System.Collections.Generic;

public class nCreatureSpawner
{
    public const int MAX_CREATURES_PER_SECTOR = 5;
    public const int MAX_CREATURES = 40;
    public const int SECTOR_SIZE = 32;

    private EdgeDynamicWorld world;

    public bool global_enable = true;
    private Dictionary<int, CreatureSpawnSector> awakeSpawnSectors = new Dictionary<int, CreatureSpawnSector>();

    private LinkedList<CreatureSpawnSector> activeSpawnSectors = new LinkedList<CreatureSpawnSector>();

    private Point[] sectorNeighbourhood = new Point[9];

    /// <summary>
    /// Lists are indexed by (int)spawnBiome, so biome values must be below 7. Biomes without spawn
    /// data keep a null list.
    /// </summary>
    private List<SpawnData>[] spawners = new List<SpawnData>[7];

    public nCreatureSpawner(EdgeDynamicWorld world)
    {
        this.world = world;

        // The offsets cover the centre sector, then the four orthogonal neighbours, then the four
        // diagonal ones.
        sectorNeighbourhood[0] = new Point(0, 0);
        sectorNeighbourhood[1] = new Point(1, 0);
        sectorNeighbourhood[2] = new Point(-1, 0);
        sectorNeighbourhood[3] = new Point(0, -1);
        sectorNeighbourhood[4] = new Point(0, 1);
        sectorNeighbourhood[5] = new Point(-1, -1);
        sectorNeighbourhood[6] = new Point(1, -1);
        sectorNeighbourhood[7] = new Point(-1, 1);
        sectorNeighbourhood[8] = new Point(1, 1);

        List<SpawnData> spawndata = world.database.getTangibles<SpawnData>();

        foreach (SpawnData data in spawndata)
        {
            int index = (int)data.spawnBiome;
            if (spawners[index] == null)
            {
                spawners[index] = new List<SpawnData>();
            }
            spawners[index].Add(data);
        }
    }

    public void UpdatePlayerIntersectSector(int x, int y)
    {
        for (int i = 0; i < sectorNeighbourhood.Length; i++)
        {
            // Sector coordinates come from integer division of the point, plus the offset, cast to
            // ushort before hashing. A point at (70,10) lies in sector (2,0).
            int sectorID = EdgeWorld.GetPointHash((ushort)(x / SECTOR_SIZE + sectorNeighbourhood[i].x),
                (ushort)(y / SECTOR_SIZE + sectorNeighbourhood[i].y));

            CreatureSpawnSector sector = null;
            if (awakeSpawnSectors.TryGetValue(sectorID, out sector))
            {
                // Refreshing the time is what keeps a sector out of Update's 5-second sleep check.
                sector.time = Time.time;
                continue;
            }
            else
            {
                sector = WakeSector(sectorID, x, y, i);
                if (sector != null)
                    sector.time = Time.time;
            }
        }
    }

    private CreatureSpawnSector WakeSector(int sectorID, int x, int y, int i)
    {
        if (awakeSpawnSectors.ContainsKey(sectorID))
        {
            return awakeSpawnSectors[sectorID];
        }

        Rect rect = new Rect();
        // Bounds are recomputed from the point and the offset index. Sector (2,0) spans x from 64
        // to 96 and y from 0 to 32.
        rect.xMin = (x / SECTOR_SIZE + sectorNeighbourhood[i].x) * SECTOR_SIZE;
        rect.xMax = SECTOR_SIZE + (x / SECTOR_SIZE + sectorNeighbourhood[i].x) * SECTOR_SIZE;
        rect.yMin = (y / SECTOR_SIZE + sectorNeighbourhood[i].y) * SECTOR_SIZE;
        rect.yMax = SECTOR_SIZE + (y / SECTOR_SIZE + sectorNeighbourhood[i].y) * SECTOR_SIZE;

        CreatureSpawnSector sector = new CreatureSpawnSector();

        // The sector goes into both collections before Wake runs, and the ContainsKey check above
        // keeps Add from seeing a duplicate key.
        awakeSpawnSectors.Add(sectorID, sector);
        activeSpawnSectors.AddLast(sector);

        sector.time = Time.time;
        sector.rect = rect;
        sector.sectorID = sectorID;

        sector.Wake(world, spawners);
        return sector;
    }

    private void SleepSector(CreatureSpawnSector sector)
    {
        // A sector is removed from both collections so the dictionary and the list stay in step.
        awakeSpawnSectors.Remove(sector.sectorID);
        activeSpawnSectors.Remove(sector);
        sector.Sleep(world);
    }

    public void Update(bool isDay)
    {
        LinkedListNode<CreatureSpawnSector> node = activeSpawnSectors.First;

        while (node != null)
        {
            // Each sector gets one last update before its staleness is checked.
            node.Value.Update(world);
            if (node.Value.time + 5f < Time.time)
            {
                // The next node is saved first because SleepSector removes the current node from
                // the list, after which its Next link can no longer be followed.
                LinkedListNode<CreatureSpawnSector> next = node.Next;
                SleepSector(node.Value);
                node = next;
            }
            else
            {
                node = node.Next;
            }
        }
    }
}
