/*
 * Populates a sector with creatures when it wakes and removes them when it sleeps. Wake makes five
 * spawn attempts of up to ten random tries each. A try picks a rarity and a random position in
 * rect, then takes the first entry of that biome's shuffled list whose rarity, time of day,
 * planetoid side, sky/cave setting and height band all fit. A successful spawn ends its attempt,
 * so one wake adds at most five creatures. Those creatures keep auto cleanup off until Sleep deals
 * with them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreatureSpawnSector
{
    public float time;
    public int sectorID;

    public LinkedList<Creature> creatures = new LinkedList<Creature>();

    private System.Random random = new System.Random();

    public Rect rect;

    public void Update(EdgeDynamicWorld world)
    {

    }

    public void Wake(EdgeDynamicWorld world, List<SpawnData>[] spawners)
    {
        bool day = true;
        if (world is EdgeOverworld)
            day = (world as EdgeOverworld).IsDaytime();

        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                SpawnFrequency freq = SpawnFrequency.Common;
                // The roll maps to a rarity: above 0.75 is Rare (25%), above 0.60 is Uncommon
                // (15%), and the rest is Common (60%).
                float spawnRoll = (float)random.NextDouble();
                if (spawnRoll > 0.75f)
                    freq = SpawnFrequency.Rare;
                else if (spawnRoll > 0.60f)
                    freq = SpawnFrequency.Uncommon;

                Vector2 spawnPos = new Vector2();
                spawnPos.x = (int)random.Range(rect.xMin, rect.xMax);
                spawnPos.y = (int)random.Range(rect.yMin, rect.yMax);


                bool inner = false;
                bool space = false;
                bool top = false;
                bool bottom = false;
                // When there is no planetoid here, all four flags stay false, so the side and
                // sky/cave filters below pass every entry.
                var mini = EGame.i.getOverworld().magnetosphere.getPlanetoid((int)spawnPos.x, (int)spawnPos.y);

                if (mini != null)
                {
                    if (mini.getInner().PointInside(spawnPos))
                        inner = true;
                    else
                        space = true;

                    if (mini.getPolygon().middle.y > spawnPos.y)
                        top = true;
                    else
                        bottom = true;
                }

                Biome biome = world.GetBiome((int)spawnPos.x, (int)spawnPos.y);

                if (biome == Biome.None)
                    continue;
                

                SpawnData entry = null;
                var currentBiomeList = spawners[(int)biome];
                if (currentBiomeList == null || currentBiomeList.Count == 0)
                    continue;
                

                // Shuffling makes the first matching entry a random choice among all the fitting
                // ones.
                currentBiomeList.Shuffle();

                // The height ratio must lie within the entry's spawnRange. For example, y 300 in a
                // world of height 1000 gives 0.3, which needs x ≤ 0.3 ≤ y.
                float percentHeight = spawnPos.y / world.height;

                for (int i2 = 0; i2 < currentBiomeList.Count; i2++)
                {
                    var spawnable = currentBiomeList[i2];

                    if (spawnable.spawnFrequency != freq)
                        continue;

                    if (!spawnable.spawnDay && day)
                        continue;

                    if (!spawnable.spawnNight && !day)
                        continue;

                    if (!spawnable.spawnTop && top)
                        continue;

                    if (!spawnable.spawnBottom && bottom)
                        continue;

                    if (!spawnable.spawnSky && space)
                        continue;

                    if (!spawnable.spawnCave && inner)
                        continue;

                    if (spawnable.spawnRange.x > percentHeight || spawnable.spawnRange.y < percentHeight)
                        continue;

                    entry = spawnable;
                    break;
                }

                // A try that matches no entry ends the whole Wake, not just this try.
                if (entry == null)
                    return;


                // Casts one ray per column across the creature's spawnSize and moves the position
                // by the shortest hit distance.
                if (entry.spawnFloor)
                {
                    bool foundFloor = false;
                    float lowestFloor = float.MaxValue;
                    for (int i2 = 0; i2 < entry.spawnSize; i2++)
                    {
                        float distFromFloor = 0;
                        Point p = new Point();
                        if (world.collisionMap.raycastCollision(spawnPos.x + i2, spawnPos.y + entry.spawnSize, 0, 32, out distFromFloor, out p))
                        {
                            if (distFromFloor < lowestFloor)
                            {
                                lowestFloor = distFromFloor;
                                foundFloor = true;
                            }
                        }
                    }

                    if(foundFloor)
                        spawnPos.y += lowestFloor;
                }


                if (world.CanSpawn(spawnPos, entry.spawnSize, true))
                {
                    SpawnCreature(world, EGame.i.getDatabase().getTangible<CreatureData>(entry.creatureGUID), spawnPos);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Creatures that have left rect are handed back to auto cleanup. Those still inside are
    /// killed. The list is emptied either way.
    /// </summary>
    public void Sleep(EdgeDynamicWorld world)
    {
        for(var c = creatures.First; c!= null; c = c.Next)
        {
            if(!rect.Contains(c.Value.pos))
            {
                // outside this sector, safe to cleanup
                c.Value.allowAutoCleanup = true;
            }
            else
            {
                // inside of sector... despawn creature (force kill)
              
                c.Value.kill();
            }
        }

        creatures.Clear();
    }

    void SpawnCreature(EdgeDynamicWorld world, CreatureData creatureData, Vector2 pos)
    {
        Creature creature = EGame.i.getCreatureFactory().Create(creatureData, world, pos.x, pos.y);
        if (creature == null)
            return;

        // The sector owns this creature's lifetime until Sleep, so automatic cleanup is turned
        // off.
        creature.allowAutoCleanup = false;
        creatures.AddFirst(creature);
    }
}

public class CreatureWave
{
    public CreatureData creatureData;
    public int amount;
    public bool spawned;
}
