/*
 * Spawns creatures around each tracked player on a randomized heartbeat and keeps server-wide
 * lists of the live ones. The constructor files every SpawnData tangible under its biome.
 * AddPlayer and RemovePlayer keep one monitor per player. Update does the work: it classifies each
 * player's position into a SpawnRule and biome, and rebuilds that player's cached common,
 * uncommon, rare and docile queues when the situation changes. It then rolls a few hostile spawns
 * and at most one docile spawn near the player. Kill events on spawned creatures remove them from
 * the server lists, which feed the caps checked on later heartbeats.
 */
using System.Collections.Generic;
using System;

public class WorldCreatureSpawner
{
    EdgeDynamicWorld world;

    /// <summary>
    /// Initial heartbeat delay only; after the first expiry Update rearms the timer with a random
    /// delay.
    /// </summary>
    public const float SpawnHeartBeat = 3;
    public const float SpawnChance = 90;
    public const float ModifierPerFail = 15;
    public const int maxBuyingPower = 300;
    public const int maxBuysDay = 7;
    public const int maxBuysNight = maxBuysDay + 2;

    /// <summary>
    /// Hostile spawning stops once a count reaches 20, because Update clamps the number of attempts
    /// to the remaining headroom under these caps.
    /// </summary>
    public const int MaxActiveCreaturesPerServer = 20;
    public const int MaxActiveCreaturesPerPlayer = 20;
    /// <summary>
    /// A docile spawn is tried only while the server list is under 10 and the player's own count is
    /// under 2.
    /// </summary>
    public const int MaxDocileCreaturesPerServer = 10;
    public const int MaxDocileCreaturesPerPlayer = 2;

    /// <summary>
    /// Band of distances for spawn positions around a player with no horizontal velocity.
    /// FarSpawnRange also sets how far a player may move vertically before their cached queues are
    /// rebuilt.
    /// </summary>
    public const float NearSpawnRange = 50;
    public const float FarSpawnRange = 80;

    /// <summary>
    /// Static, so clearing it stops every spawner instance; Update checks it before anything else.
    /// </summary>
    public static bool global_enable = true;

    /// <summary>
    /// One monitor per player, holding that player's cached spawn queues, the rule, day flag and Y
    /// position of the last rebuild, and the player's own creature counts.
    /// </summary>
    List<PlayerCreatureSpawnerMonitor> playerMonitors = new List<PlayerCreatureSpawnerMonitor>();

    /// <summary>
    /// Server-wide live creatures, split by whether they came from a docile queue; entries leave
    /// only through the two kill handlers.
    /// </summary>
    List<Creature> activeCreatures = new List<Creature>();
    List<Creature> docileCreatures = new List<Creature>();
    /// <summary>
    /// One bucket per biome, indexed by the Biome's byte value.
    /// </summary>
    List<SpawnData>[] spawners;
    static System.Random random = new System.Random();
    Timer heartBeatTimer = new Timer(SpawnHeartBeat);

    /// <summary>
    /// Loads all SpawnData tangibles from the world's database once and files each under its biome,
    /// so later lookups scan only one biome's list. Each spawnBiome byte value must be 0 to 6, the
    /// range of the seven buckets.
    /// </summary>
    public WorldCreatureSpawner(EdgeDynamicWorld world)
    {
        List<SpawnData> spawners = world.database.getTangibles<SpawnData>();

        this.spawners = new List<SpawnData>[7];
        for (int i = 0; i < this.spawners.Length; i++)
        {
            this.spawners[i] = new List<SpawnData>();
        }

        foreach (var sp in spawners)
        {
            int bitmask = (byte)sp.spawnBiome;
            this.spawners[bitmask].Add(sp);
        }
    }

    /// <summary>
    /// Registers a player once; a later call with a player that compares equal with == is ignored,
    /// so no player gets two monitors.
    /// </summary>
    public void AddPlayer(PlayerEntity player)
    {
        foreach (var p in playerMonitors)
            if (p.player == player)
                return;

        playerMonitors.Add(new PlayerCreatureSpawnerMonitor { player = player });
    }

    /// <summary>
    /// Drops the first monitor whose player matches; an unknown player changes nothing. Creatures
    /// already spawned for that player stay in the server-wide lists.
    /// </summary>
    public void RemovePlayer(PlayerEntity player)
    {
        PlayerCreatureSpawnerMonitor remove = null;

        foreach (var p in playerMonitors)
            if (p.player == player)
            {
                remove = p;
                break;
            }

        if (remove != null)
            playerMonitors.Remove(remove);
    }

    /// <summary>
    /// Builds a PurchaseTable of the biome's spawn entries that pass the same depth, day/night and
    /// position filters as Update, each priced by its spawnCost. spawnRange.x and .y are inclusive
    /// depth bounds. Each flag set in rule excludes entries whose matching spawn flag is false, so
    /// with SpawnRule.None only depth and time of day filter.
    /// </summary>
    PurchaseTable<SpawnData> getSpawners(float spawnDepth, bool day, Biome biome, SpawnRule rule)
    {
        List<SpawnData> generalSpawners = spawners[(byte)biome];
        PurchaseTable<SpawnData> ret = new PurchaseTable<SpawnData>(0);
        for (int i = 0; i < generalSpawners.Count; i++)
        {
            SpawnData data = generalSpawners[i];
            if (data.spawnRange.x > spawnDepth || data.spawnRange.y < spawnDepth)
                continue;
            if (!data.spawnSky && rule.IsFlagSet(SpawnRule.Sky))
                continue;
            if (!data.spawnTop && rule.IsFlagSet(SpawnRule.Top))
                continue;
            if (!data.spawnDay && day)
                continue;
            if (!data.spawnNight && !day)
                continue;
            if (!data.spawnCave && rule.IsFlagSet(SpawnRule.Cave))
                continue;
            if (!data.spawnBottom && rule.IsFlagSet(SpawnRule.Bottom))
                continue;

            ret.Add(data.spawnCost, true, data);
        }
        return ret;
    }

    /// <summary>
    /// Runs one spawn pass per heartbeat; calls between heartbeats return at once. For each monitor
    /// it derives rule and biome, refreshes the cached queues if needed, then makes up to four
    /// hostile spawn attempts and one docile attempt.
    /// </summary>
    public void Update(bool day)
    {
        if (!global_enable) return;
        if (!heartBeatTimer.expired()) return;
        // Rearmed before the cap checks, so a pass that spawns nothing still waits a full random
        // interval.
        heartBeatTimer.set(random.Range(2, 6));

        // Skips the whole pass only when both server lists are over their caps; if either is
        // under, the per-player checks and clamps decide.
        if (activeCreatures.Count > MaxActiveCreaturesPerServer && docileCreatures.Count > MaxDocileCreaturesPerServer)
            return;

        foreach (var monitor in playerMonitors)
        {
            // A player is skipped only when over the hostile cap and still under the docile cap;
            // every other case reaches the clamps and the docile check below.
            if (monitor.ActiveCreatures > MaxActiveCreaturesPerPlayer && monitor.DocileCreatures < MaxDocileCreaturesPerPlayer)
                continue;

            // Off the overworld, rule and biome stay None, so queues come from the Biome.None
            // bucket with only depth and day filtering.
            SpawnRule rule = SpawnRule.None;
            Biome biome = Biome.None;
            if (monitor.player.currentWorld == EGame.i.getOverworld())
            {
                // The planetoid is looked up at the player's position truncated to ints; when none
                // is found the rule stays None but the biome is still read.
                Planetoid location = EGame.i.getOverworld().magnetosphere.getPlanetoid((int)monitor.player.pos.x, (int)monitor.player.pos.y);

                if (location != null)
                {
                    // Inside the inner polygon counts as Cave, anywhere else as Sky. A player Y
                    // below the polygon's middle Y sets Top, otherwise Bottom, so a located rule
                    // always carries two flags.
                    if (location.getInner().PointInside(monitor.player.pos))
                        rule |= SpawnRule.Cave;
                    else
                        rule |= SpawnRule.Sky;

                    if (location.getPolygon().middle.y > monitor.player.pos.y)
                        rule |= SpawnRule.Top;
                    else
                        rule |= SpawnRule.Bottom;
                }

                biome = monitor.player.EOSWorld.GetBiome((int)monitor.player.pos.x, (int)monitor.player.pos.y);
            }

            // Invalidates the cache when the position class or day/night changes, or when the
            // player has moved more than FarSpawnRange vertically since the last rebuild. Example:
            // queues built at y 1000 stay valid up to y 1080 and are cleared at 1080.5.
            if (rule != monitor.lastRule || day != monitor.lastDay || Math.Abs(monitor.lastYPos - monitor.player.pos.y) > FarSpawnRange)
            {
                monitor.common.Clear();
                monitor.uncommon.Clear();
                monitor.rare.Clear();
                monitor.docile.Clear();
            }

            // Rebuilds whenever all four queues are empty, which also happens on every heartbeat
            // when nothing in the biome matched. The last* fields are recorded only here, so
            // vertical drift is measured from the rebuild point.
            if (monitor.common.Count + monitor.uncommon.Count + monitor.rare.Count + monitor.docile.Count == 0)
            {
                monitor.lastYPos = monitor.player.pos.y;
                monitor.lastRule = rule;
                monitor.lastDay = day;

                // recalculate
                float spawnDepth = monitor.player.pos.y / 8000f;

                List<SpawnData> genSpawners = spawners[(byte)biome];

                for (int i = 0; i < genSpawners.Count; i++)
                {
                    if (genSpawners[i].spawnRange.x > spawnDepth || genSpawners[i].spawnRange.y < spawnDepth)
                        continue;
                    if (!genSpawners[i].spawnSky && rule.IsFlagSet(SpawnRule.Sky))
                        continue;
                    if (!genSpawners[i].spawnTop && rule.IsFlagSet(SpawnRule.Top))
                        continue;
                    if (!genSpawners[i].spawnDay && day)
                        continue;
                    if (!genSpawners[i].spawnNight && !day)
                        continue;
                    if (!genSpawners[i].spawnCave && rule.IsFlagSet(SpawnRule.Cave))
                        continue;
                    if (!genSpawners[i].spawnBottom && rule.IsFlagSet(SpawnRule.Bottom))
                        continue;

                    // Docile entries go only to the docile queue whatever their spawnFrequency; a
                    // frequency other than the three cases adds nothing.
                    if (genSpawners[i].docile)
                    {
                        monitor.docile.Add(new SpawnQueueEntry
                        {
                            creatureGUID = genSpawners[i].creatureGUID,
                            spawnSize = genSpawners[i].spawnSize,
                            floor = genSpawners[i].spawnFloor
                        });
                        continue;
                    }

                    switch (genSpawners[i].spawnFrequency)
                    {
                        case SpawnFrequency.Common:
                            monitor.common.Add(new SpawnQueueEntry
                            {
                                creatureGUID = genSpawners[i].creatureGUID,
                                spawnSize = genSpawners[i].spawnSize,
                                floor = genSpawners[i].spawnFloor
                            });
                            break;
                        case SpawnFrequency.Uncommon:
                            monitor.uncommon.Add(new SpawnQueueEntry
                            {
                                creatureGUID = genSpawners[i].creatureGUID,
                                spawnSize = genSpawners[i].spawnSize,
                                floor = genSpawners[i].spawnFloor
                            });
                            break;
                        case SpawnFrequency.Rare:
                            monitor.rare.Add(new SpawnQueueEntry
                            {
                                creatureGUID = genSpawners[i].creatureGUID,
                                spawnSize = genSpawners[i].spawnSize,
                                floor = genSpawners[i].spawnFloor
                            });
                            break;
                    }
                }
            }

            // Next excludes its upper bound, so this gives 1 to 4 before the clamps. Example: with
            // 18 server creatures the server clamp allows 2; with 25 the headroom clamps to 0 and
            // no hostile attempts run.
            int attempts = random.Next(1, 5); // max 4
            attempts = UnityEngine.Mathf.Clamp(attempts, 0, UnityEngine.Mathf.Clamp(MaxActiveCreaturesPerServer - activeCreatures.Count, 0, 5)); // max 4
            attempts = UnityEngine.Mathf.Clamp(attempts, 0, UnityEngine.Mathf.Clamp(MaxActiveCreaturesPerPlayer - monitor.ActiveCreatures, 0, 5)); // max 4

            UnityEngine.Vector2 pos;
            SpawnQueueEntry entry = null;
            for (int i = 0; i < attempts; i++)
            {
                // Rolls 1 to 100: up to 10 picks rare, up to 30 uncommon, the rest common. An
                // empty rare queue lets a low roll fall through to the uncommon test, and an empty
                // uncommon queue sends it on to common. With all queues filled the split is 10, 20
                // and 70 percent.
                int rndSpawn = random.Next(1, 101);
                int index = 0;

                if (rndSpawn <= 10 && monitor.rare.Count > 0)
                {
                    index = random.Next(0, monitor.rare.Count);
                    if (index < monitor.rare.Count)
                        entry = monitor.rare[index];
                }
                else if (rndSpawn <= 30 && monitor.uncommon.Count > 0)
                {
                    index = random.Next(0, monitor.uncommon.Count);
                    if (index < monitor.uncommon.Count)
                        entry = monitor.uncommon[index];
                }
                else if (monitor.common.Count > 0)
                {
                    index = random.Next(0, monitor.common.Count);
                    if (index < monitor.common.Count)
                        entry = monitor.common[index];
                }

                if (entry == null)
                    continue;

                // Up to ten candidate positions are tried for the chosen entry; the first that
                // passes the checks spawns and ends the search.
                for (int j = 0; j < 10; j++)
                {
                    // A player with no horizontal velocity gets a point in a random direction at a
                    // distance from random.Range between NearSpawnRange and FarSpawnRange. A
                    // moving player gets a point 65 ahead along their velocity plus a random
                    // offset of up to 65, so creatures tend to appear where the player is heading.
                    if (monitor.player.vel.x == 0)
                        pos = monitor.player.pos + random.Direction() * random.Range(NearSpawnRange, FarSpawnRange);
                    else
                        pos = monitor.player.pos + monitor.player.vel.normalized * 65 + random.Direction() * random.Range(0, 65);

                    if (!monitor.player.EOSWorld.CanSpawn(pos, entry.spawnSize, true))
                        continue;
                    // Floor-bound entries need ground found by findFloor, which may shift pos by
                    // up to ten rows of increasing Y; a failure moves on to the next candidate.
                    if (entry.floor && !findFloor(monitor.player.EOSWorld, entry.spawnSize, ref pos))
                        continue;

                    // A null from the factory abandons this entry for the attempt instead of
                    // trying other positions.
                    Creature nCreature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(entry.creatureGUID), monitor.player.currentWorld, pos.x, pos.y, false);

                    if (nCreature == null) // early out
                        break;

                    // The kill handler keeps activeCreatures current; the monitor keeps the
                    // per-player count.
                    nCreature.onEntityEvent += creature_onEntityEvent;
                    activeCreatures.Add(nCreature);
                    monitor.AddCreature(nCreature);

                    break;
                }
            }

            // At most one docile spawn per player per heartbeat, and only while both docile caps
            // have room.
            if (docileCreatures.Count < MaxDocileCreaturesPerServer && monitor.DocileCreatures < MaxDocileCreaturesPerPlayer)
            {
                entry = null;
                // With an empty docile queue Next(0, 0) returns 0, the bounds check fails, entry
                // stays null and the continue moves on to the next player.
                int index = random.Next(0, monitor.docile.Count);
                if (index < monitor.docile.Count)
                    entry = monitor.docile[index];

                if (entry == null)
                    continue;

                for (int j = 0; j < 10; j++)
                {
                    if (monitor.player.vel.x == 0)
                        pos = monitor.player.pos + random.Direction() * random.Range(NearSpawnRange, FarSpawnRange);
                    else
                        pos = monitor.player.pos + monitor.player.vel.normalized * 65 + random.Direction() * random.Range(0, 65);

                    if (!monitor.player.EOSWorld.CanSpawn(pos, entry.spawnSize, true))
                        continue;
                    if (entry.floor && !findFloor(monitor.player.EOSWorld, entry.spawnSize, ref pos))
                        continue;

                    Creature nCreature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(entry.creatureGUID), monitor.player.currentWorld, pos.x, pos.y, false);

                    if (nCreature == null) // early out
                        break;

                    // Docile creatures get their own handler, so a kill removes them from
                    // docileCreatures rather than activeCreatures.
                    nCreature.onEntityEvent += docile_onEntityEvent;
                    docileCreatures.Add(nCreature);
                    monitor.AddDocile(nCreature);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Subscribed to each hostile creature. On a kill event it drops the creature from
    /// activeCreatures, which frees server headroom for later heartbeats. It returns true for every
    /// event.
    /// </summary>
    bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (evt == EntityEvent.kill)
            activeCreatures.Remove((Creature)entity);

        return true;
    }

    bool docile_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (evt == EntityEvent.kill)
            docileCreatures.Remove((Creature)entity);

        return true;
    }

    /// <summary>
    /// Scans the row at Y plus spawnSize across spawnSize columns for a non-zero foreground tile,
    /// moving position one row per try. It makes up to ten tries, the value of
    /// MaxDocileCreaturesPerServer. Example: spawnSize 2 at (100, 50) checks (100, 52) and (101,
    /// 52), then moves to y 51 and checks row 53, and so on to row 61. On success position keeps
    /// the Y where ground was found; on failure it has moved ten rows. A spawnSize of 0 checks no
    /// tiles and always returns false.
    /// </summary>
    bool findFloor(EdgeDynamicWorld world, int spawnSize, ref UnityEngine.Vector2 position)
    {
        int tries = MaxDocileCreaturesPerServer;
        while (tries > 0)
        {
            tries--;
            for (int x = 0; x < spawnSize; x++)
            {
                if (world.GetForeground((int)position.x + x, (int)position.y + spawnSize) != 0)
                {
                    return true;
                }
            }

            position.y += 1;
        }

        return false;
    }

    /// <summary>
    /// Logs which creatures could spawn at a given point. It uses the same rule, biome and filter
    /// logic as Update, but reads the biome and day or night from the overworld directly.
    /// </summary>
    public void GetDebugSpawnChances(UnityEngine.Vector2 checkPos)
    {
        SpawnRule rule = SpawnRule.None;
        Biome biome = Biome.None;
        var common = new List<string>();
        var uncommon = new List<string>();
        var rare = new List<string>();
        var docile = new List<string>();

        {// player monitor

            Planetoid location = EGame.i.getOverworld().magnetosphere.getPlanetoid((int)checkPos.x, (int)checkPos.y);

            if (location.getInner().PointInside(checkPos))
                rule |= SpawnRule.Cave;
            else
                rule |= SpawnRule.Sky;

            if (location.getPolygon().middle.y > checkPos.y)
                rule |= SpawnRule.Top;
            else
                rule |= SpawnRule.Bottom;

            biome = EGame.i.getOverworld().GetBiome((int)checkPos.x, (int)checkPos.y);
        }

        // spawn queue monitor
        {
            {// recalculate
                float spawnDepth = checkPos.y / 8000f;

                List<SpawnData> genSpawners = spawners[(byte)biome];

                for (int i = 0; i < genSpawners.Count; i++)
                {
                    if (genSpawners[i].spawnRange.x > spawnDepth || genSpawners[i].spawnRange.y < spawnDepth)
                        continue;
                    if (!genSpawners[i].spawnSky && rule.IsFlagSet(SpawnRule.Sky))
                        continue;
                    if (!genSpawners[i].spawnTop && rule.IsFlagSet(SpawnRule.Top))
                        continue;
                    if (!genSpawners[i].spawnDay && EGame.i.getOverworld().IsDaytime())
                        continue;
                    if (!genSpawners[i].spawnNight && !EGame.i.getOverworld().IsDaytime())
                        continue;
                    if (!genSpawners[i].spawnCave && rule.IsFlagSet(SpawnRule.Cave))
                        continue;
                    if (!genSpawners[i].spawnBottom && rule.IsFlagSet(SpawnRule.Bottom))
                        continue;

                    if (genSpawners[i].docile)
                    {
                        docile.Add(genSpawners[i].creatureGUID);
                        continue;
                    }

                    switch (genSpawners[i].spawnFrequency)
                    {
                        case SpawnFrequency.Common:
                            common.Add(genSpawners[i].creatureGUID);
                            break;
                        case SpawnFrequency.Uncommon:
                            uncommon.Add(genSpawners[i].creatureGUID);
                            break;
                        case SpawnFrequency.Rare:
                            rare.Add(genSpawners[i].creatureGUID);
                            break;
                    }
                }
            }
        }

        // Percentages are split evenly within each tier from fixed totals of 60, 30 and 10 for
        // common, uncommon and rare, and 100 for docile; three common entries each show 20%.
        string debug = "Spawn Chances:\n";
        for (int i = 0; i < common.Count; i++)
            debug += common[i] + " , " + 60f / common.Count + "% Chance\n";
        for (int i = 0; i < uncommon.Count; i++)
            debug += uncommon[i] + " , " + 30f / uncommon.Count + "% Chance\n";
        for (int i = 0; i < rare.Count; i++)
            debug += rare[i] + " , " + 10f / rare.Count + "% Chance\n";
        for (int i = 0; i < docile.Count; i++)
            debug += docile[i] + " , " + 100f / docile.Count + "% Chance\n";

        UnityEngine.Debug.Log(debug);
    }
}
