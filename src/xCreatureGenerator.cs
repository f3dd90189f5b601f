/*
 * Spawns creatures around fixed sensor points while players of the world are near them, within
 * caps on creature count and on total spawn cost. AddSpawn filters each entry per sensor by
 * day/night, height, top/bottom and cave/sky flags into that sensor's purchase table. Update
 * periodically has sensors buy spawners and marks sensors near players active. On the overworld it
 * also culls day or night creatures, then queues _Generate on the Spawns thread for active sensors
 * with unfilled slots. _Generate tests random points and records each creature with its sensor and
 * spawn entry, so a dead creature frees its slot on a later Update.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Random = System.Random;

/// <summary>
/// Links a spawned creature to the sensor and spawn entry that produced it, so its slot in
/// sensor.spawned can be cleared after death.
/// </summary>
public struct ActiveCreature
{
    public Creature creature;
    public GeneratorSensor sensor;
    public SpawnData spawnData;
}

public class xCreatureGenerator
{
    /// <summary>
    /// Passed to each sensor's BuySpawners; its starting value also becomes the cap on the summed
    /// spawnCost of live creatures.
    /// </summary>
    private int buyingPower  = 0;
    private int maxActiveCreatures = 0;
    private int maxActiveBuyingPower = 0;
    private Polygon caveTestPoly = null;

    private List<GeneratorSensor> sensors = new List<GeneratorSensor>();
    private List<ActiveCreature> activeCreatures = new List<ActiveCreature>();
    private Random random = new Random();

    private List<SpawnData> creaturePool = new List<SpawnData>();
    public float buyingModifier = 1f;
    private List<GeneratorSensor> activeSensors = new List<GeneratorSensor>();
    private Entity[] checkEntity = new Entity[1];
    private Vector2 shiftDirection = Vector2.up;
    public xCreatureGenerator(int buyingPower, int maxActiveCreatures)
    {
        this.buyingPower = buyingPower;
        this.maxActiveCreatures = maxActiveCreatures;
        maxActiveBuyingPower = buyingPower;
    }

    public void SetCaveTestPoly(Polygon polygon)
    {
        this.caveTestPoly = polygon;
    }

    public void AddSensor(bool top, bool cave, Vector2 position, float range)
    {
        // A sensor added after spawns only receives them when RebuildSensorSpawner runs.
        sensors.Add(new GeneratorSensor() { position = position, range = range, top = top, cave = cave });
    }

    public void AddSpawn(EdgeDynamicWorld world, int cost, string spawnerGUID)
    {
        // Unknown GUIDs are ignored; a known entry joins the pool and each current sensor it
        // qualifies for.
        var spawner = EGame.i.getDatabase().getTangible<SpawnData>(spawnerGUID);
        if (spawner != null)
        {
            creaturePool.Add(spawner);
            AddSensorSpawner(world, spawner);
        }
    }

    public void RemoveCreature(string spawnerGUID)
    {
        var spawner = EGame.i.getDatabase().getTangible<SpawnData>(spawnerGUID);
        if (spawner != null)
        {
            // Removes one pool entry and strips it from every sensor's purchase table.
            creaturePool.Remove(spawner);
            RemoveSensorSpawner(spawner);
        }
    }

    private void AddSensorSpawner(EdgeDynamicWorld world, SpawnData spawner)
    {
        foreach (var sensor in sensors)
        {
            // The day/night and master pod filters apply only on the overworld.
            if (world == EGame.i.getOverworld() && world != null)
            {
                if (EGame.i.getOverworld().IsDaytime() && spawner.spawnDay == false) continue;
                if (EGame.i.getOverworld().IsDaytime() == false && spawner.spawnNight == false) continue;

                //If the sensor is near the master pod it is considered a part of the overworld and not the sky.
                var sqrDist = (EGame.i.GetMasterPod().placeable.Middle - sensor.position).sqrMagnitude;
                // A sensor within 100 units of the master pod takes no overworld spawns.
                if (sqrDist < 100 * 100) continue;
            }

            //Get height percentage
            var heightPer = sensor.position.y / 8000f;

            //If it fails a range test then ignore.
            if (spawner.spawnRange.x > heightPer || spawner.spawnRange.y < heightPer) continue;

            //If it fails biome test then ignore.
            if (sensor.top && spawner.spawnTop == false) continue;
            // Each flag pair must allow the sensor's kind; e.g. a top sensor that is not in a cave
            // needs both spawnTop and spawnSky.
            if (sensor.top == false && spawner.spawnBottom == false) continue;
            if (sensor.cave && spawner.spawnCave == false) continue;
            if (sensor.cave == false && spawner.spawnSky == false) continue;

            // Added with its spawnCost and spawnCommon into the sensor's purchase table.
            sensor.purchaseSpawners.Add(spawner.spawnCost, spawner.spawnCommon, spawner);
        }
    }

    private void RemoveSensorSpawner(SpawnData data)
    {
        foreach (var sensor in sensors)
        {
            sensor.purchaseSpawners.RemoveProduct(data);
        }
    }

    private void RebuildSensorSpawner(EdgeDynamicWorld world)
    {
        foreach (var sensor in sensors)
        {
            // Fresh tables and a lastPull of zero force a new purchase on the next Update that has
            // a player in the world.
            sensor.purchaseSpawners = new PurchaseTable<SpawnData>(0);
            sensor.lastPull = 0;
            foreach (var spawner in creaturePool)
            {
                AddSensorSpawner(world, spawner);
            }
        }
    }

    public bool HasActiveCreatures()
    {
        return activeCreatures.Count != 0;
    }

    public void Despawn()
    {
        // Kills each tracked creature and forgets it; the sensors' spawned flags are left as they
        // are.
        foreach (var creature in activeCreatures)
        {
            creature.creature.kill();
        }

        activeCreatures.Clear();
    }

    public void Update(EdgeDynamicWorld world)
    {
        // Dead creatures are collected first because a list cannot be modified while it is being
        // enumerated.
        lock (activeCreatures)
        {
            List<ActiveCreature> removed = new List<ActiveCreature>();
            foreach (var creature in activeCreatures)
            {
                if (creature.creature._killed)
                {
                    removed.Add(creature);
                }
            }

            foreach (var creature in removed)
            {
                // Clears the spawned flag at the first slot of the creature's sensor that holds
                // the same spawn entry, reopening it for _Generate.
                for (int i = 0; i < creature.sensor.spawners.Count; i++)
                {
                    if (creature.spawnData == creature.sensor.spawners[i])
                    {
                        creature.sensor.spawned[i] = false;
                        break;
                    }
                }
                activeCreatures.Remove(creature);
            }
        }

        //Look through player list and find players inside this world.
        //Find sensors that are inside the ranges.
        lock (activeSensors)
        {
            // Active flags are rebuilt from scratch on each call.
            foreach (var sensor in activeSensors)
            {
                sensor.active = false;
            }

            activeSensors.Clear();

            foreach (var player in EGame.i.getPlayers())
            {
                if (player == null) continue;
                if (player.EOSWorld != world) continue;

                foreach (var sensor in sensors)
                {
                    //Buy new spawners once a minute.
                    if (sensor.lastPull + 60 < Timer.time || sensor.lastPull == 0)
                    {
                        sensor.lastPull = Timer.time;
                        sensor.BuySpawners(buyingPower, 10);
                    }

                    var pDistVec = (player.pos - sensor.position);
                    var dist = pDistVec.sqrMagnitude;
                    // The active radius is range times the square root of 2.5, about 1.58 ranges;
                    // e.g. range 20 activates within about 31.6.
                    sensor.active = dist < sensor.range * sensor.range * 2.5f;
                    if (sensor.active)
                    {
                        activeSensors.Add(sensor);
                    }
                }
            }
        }

        // On the overworld, creatures of the wrong time of day that are away from players are
        // killed on each update.
        if (world == EGame.i.getOverworld())
        {
            if (EGame.i.getOverworld().IsDaytime())
            {
                RemoveNightCreatures(EGame.i.getOverworld());
            }
            else
            {
                RemoveDayCreatures(EGame.i.getOverworld());
            }
        }

        // No new generation while the summed spawn cost or the creature count is at its cap.
        if (HasBuyingPowerRoom() == false) return;
        if (activeCreatures.Count >= maxActiveCreatures) return;

        foreach (var sensor in activeSensors)
        {
            if (sensor.generating == false)
            {
                //Check to see if any spawners in the sensor haven't spawned yet.
                var hasSpawns = false;
                for (int i = 0; i < sensor.spawned.Count; i++)
                {
                    if (sensor.spawned[i] == false)
                    {
                        hasSpawns = true;
                        break;
                    }
                }

                if (hasSpawns == false)
                    continue;

                // The generating flag keeps a sensor from being queued again until its _Generate
                // finishes on the Spawns thread.
                sensor.generating = true;
                ThreadEvents.AddThreadMessage(Threads.Spawns, delegate (ThreadMessage msg)
                {
                    _Generate(world, sensor);
                    sensor.generating = false;
                });
            }
        }
    }

    private bool HasBuyingPowerRoom()
    {
        return SumOfActiveCreatures() < maxActiveBuyingPower;
    }

    private float SumOfActiveCreatures()
    {
        // Integer sum of spawnCost; e.g. two creatures costing 3 and 4 give 7.
        var amount = 0;
        lock (activeCreatures)
        {
            foreach (var creature in activeCreatures)
            {
                amount += creature.spawnData.spawnCost;
            }
        }

        return amount;
    }

    public void OnDrawGizmo()
    {
        Gizmos.color = XKCDColors.LightBlue;
        foreach (var sensor in sensors)
        {
            Gizmos.DrawWireSphere(sensor.position, sensor.range);
        }
    }

    private void _Generate(EdgeDynamicWorld world, GeneratorSensor sensor)
    {
        var spawn = Vector2.zero;

        var dist = random.Range(0f, 6.28318548f);
        var range = random.Range(0, sensor.range);

        for (var i = 0; i < sensor.spawned.Count; i++)
        {
            var spawner = sensor.spawners[i];

            // Entries that would push the summed cost to or past the cap are skipped; e.g. with a
            // cap of 10, active cost 7 and cost 3 gives 10, so the entry is skipped.
            if (spawner.spawnCost + SumOfActiveCreatures() >= maxActiveBuyingPower) continue;

            if (sensor.spawned[i]) continue;
            if (spawner == null) break;
            if (sensor.active == false) break;

            // Up to 100 random points are tried for each slot.
            for (int j = 0; j < 100; j++)
            {
                if (sensor.active == false) break;

                // Candidate point at a random direction and a random fraction of the range from
                // the sensor.
                spawn = sensor.position + random.Direction() * (random.Float() * sensor.range);

                if (!valdateSpace(world, spawner, spawn)) continue;

                if (spawner.spawnFloor)
                {
                    // findFloor can shift the point along y, so the later tests use the shifted
                    // point.
                    if (!findFloor(world, spawner, ref spawn)) continue;
                }

                //Check to see if its too close to other creatures
                var tooClose = false;
                foreach (var other in activeCreatures)
                {
                    if (other.creature == null || other.creature._killed) continue;

                    var dSqr = (other.creature.pos - spawn).sqrMagnitude;
                    // Candidates within 30 units of a live creature are rejected.
                    if (dSqr < 30 * 30)
                    {
                        tooClose = true;
                        break;
                    }
                }

                if (tooClose) continue;

                //Check to see if other people in the world are too close.
                var tooClosePlayer = true;
                // Candidates within 10 units of any player in this world are rejected.
                foreach (var player in EGame.i.getPlayers())
                {
                    if (player == null) continue;
                    if (player.EOSWorld != world) continue;

                    var dSqr = (player.pos - spawn).sqrMagnitude;
                    if (dSqr < 10 * 10)
                    {
                        tooClosePlayer = false;
                        break;
                    }
                }

                if (tooClosePlayer == false) continue;

                //Check to see if its too close to the spaceship
                var tooClose2 = false;

                if (world == EGame.i.getOverworld())
                {
                    Vector2 podLocation = (Vector2)EGame.i.GetMasterPod().placeable.Middle;
                    var dSqr = (podLocation - spawn).sqrMagnitude;
                    // On the overworld, points within 80 units of the master pod are rejected.
                    if (dSqr < 80 * 80)
                    {
                        tooClose2 = true;
                    }
                }

                if (tooClose2) continue;

                //Check for field test. Mainly inside spaceship?
                bool hasSpawnedInField = false;
                PlayerEntity closestPlayerField = null;
                // Requires a player within 30 units, so a spawn lands between 10 and 30 units from
                // some player; the last such player in the list becomes the hate candidate.
                foreach (var player in EGame.i.getPlayers())
                {
                    if (player == null) continue;
                    if (player.EOSWorld != world) continue;
                    var dSqr = (player.pos - spawn).sqrMagnitude;
                    if (dSqr < 30 * 30)
                    {
                        hasSpawnedInField = true;
                        closestPlayerField = player;
                    }
                }

                if (hasSpawnedInField == false) continue;

                //Biome test
                if (!spawner.spawnSky)
                {
                    if (caveTestPoly == null)
                    {
                        // Non-sky entries need a non-zero background byte or, when a cave polygon
                        // is set, a point inside it; non-cave entries need the opposite.
                        if ((byte)world.GetBackground((int)spawn.x, (int)spawn.y) == 0) continue;
                    }

                    else if (!caveTestPoly.PointInside(spawn)) continue;
                }

                if (!spawner.spawnCave)
                {
                    if (caveTestPoly == null)
                    {
                        if ((byte)world.GetBackground((int)spawn.x, (int)spawn.y) != 0) continue;
                    }
                    else if (caveTestPoly.PointInside(spawn)) continue;
                }

                var dSqrSourceOrigin = (sensor.position - spawn).sqrMagnitude;
                // findFloor may have moved the point out of range, so the distance is checked
                // again.
                if (dSqrSourceOrigin > sensor.range * sensor.range)
                {
                    continue;
                }

                var creatureData = EGame.i.getDatabase().getTangible<CreatureData>(spawner.creatureGUID);
                var creature = EGame.i.getCreatureFactory().Create(
                    creatureData,
                    world,
                    spawn.x + 0.5f,
                    spawn.y + 0.5f,
                    false
                );

                if (creature != null)
                {
                    lock (activeCreatures)
                    {
                        activeCreatures.Add(new ActiveCreature() { creature = creature, sensor = sensor, spawnData = spawner });
                    }

                    var distPlayer = Vector2.Distance(spawn, closestPlayerField.pos);
                    // About a quarter of these spawns start with hate toward the nearby player.
                    if (distPlayer < 30 && random.NextDouble() > 0.75 && closestPlayerField != null)
                    {
                        var baseCreature = creature.script as BaseCreature;
                        if (baseCreature != null)
                        {
                            baseCreature.AddHate(closestPlayerField, 1);
                        }
                    }

                    // Marks the slot filled and moves on to the next slot.
                    sensor.spawned[i] = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rejects the point if any cell of the spawnSize square starting at it has foreground, or a
    /// background byte of 13 or more; e.g. size 2 at (5,7) checks x 5 to 6 and y 7 to 8.
    /// </summary>
    private bool valdateSpace(EdgeDynamicWorld world, SpawnData spawner, Vector2 position)
    {
        for (int x = 0; x < spawner.spawnSize; x++)
        {
            for (int y = 0; y < spawner.spawnSize; y++)
            {
                var x2 = (int)position.x + x;
                var y2 = (int)position.y + y;

                //Also make sure we are not inside terrain
                if ((byte)world.GetForeground(x2, y2) != 0)
                    return false;

                //Make sure we are not in the null walls
                if ((byte)world.GetBackground(x2, y2) >= 13)
                    return false;
            }
        }

        return true;
    }

    private bool findFloor(EdgeDynamicWorld world, SpawnData spawner, ref Vector2 position)
    {
        // Steps the point by one along y, for up to 100 steps, until the row at y plus spawnSize
        // has foreground under one of its columns; e.g. size 2 at y 10 tests row 12.
        var maxFind = 100;
        while (maxFind > 0)
        {
            maxFind--;
            for (int x = 0; x < spawner.spawnSize; x++)
            {
                if ((byte)world.GetForeground(
                    (int)position.x + x,
                    (int)position.y + spawner.spawnSize
                    ) != 0)
                {
                    return true;
                }
            }

            position.y += 1;
        }

        return false;
    }

    public void OnNight(EdgeOverworld overworld)
    {
        // Sensors are rebuilt for the new time of day before mismatched creatures are culled.
        RebuildSensorSpawner(overworld);
        RemoveDayCreatures(overworld);
    }

    public void OnDay(EdgeOverworld overworld)
    {
        RebuildSensorSpawner(overworld);
        RemoveNightCreatures(overworld);
    }

    private void RemoveDayCreatures(EdgeOverworld overworld)
    {
        foreach (var creature in activeCreatures)
        {
            // Entries allowed at night are kept; the others die unless a player in the overworld
            // is within 30 units.
            if (creature.spawnData.spawnNight) continue;

            //Check to see if a player is near the creature
            var nearPlayer = false;
            foreach (var player in EGame.i.getPlayers())
            {
                if (player == null) continue;
                if (player.EOSWorld != overworld) continue;

                var dSqr = (player.pos - creature.creature.pos).sqrMagnitude;
                if (dSqr < 30 * 30)
                {
                    nearPlayer = true;
                    break;
                }
            }

            if (nearPlayer) continue;

            creature.creature.kill();
        }
    }

    private void RemoveNightCreatures(EdgeOverworld overworld)
    {
        foreach (var creature in activeCreatures)
        {
            // Entries allowed by day are kept; the others die unless a player in the overworld is
            // within 30 units.
            if (creature.spawnData.spawnDay) continue;

            //Check to see if a player is near the creature
            var nearPlayer = false;
            foreach (var player in EGame.i.getPlayers())
            {
                if (player == null) continue;
                if (player.EOSWorld != overworld) continue;

                var dSqr = (player.pos - creature.creature.pos).sqrMagnitude;
                if (dSqr < 30 * 30)
                {
                    nearPlayer = true;
                    break;
                }
            }

            if (nearPlayer) continue;

            creature.creature.kill();
        }
    }
}
