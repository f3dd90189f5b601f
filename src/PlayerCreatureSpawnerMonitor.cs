/*
 * Keeps per-player lists of live spawned creatures, hostile and docile, whose sizes
 * ActiveCreatures and DocileCreatures report. Adding a creature subscribes a handler to its entity
 * events that removes it from its list when a kill event arrives. The public queues and last-seen
 * fields are state for other code to fill and read.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCreatureSpawnerMonitor
{
    public float PlayerModifier;

    public PlayerEntity player;

    public float lastYPos;
    public SpawnRule lastRule;
    public bool lastDay = true;

    private List<Creature> spawned = new List<Creature>();
    private List<Creature> dociles = new List<Creature>();

    public List<SpawnQueueEntry> common = new List<SpawnQueueEntry>();
    public List<SpawnQueueEntry> uncommon = new List<SpawnQueueEntry>();
    public List<SpawnQueueEntry> rare = new List<SpawnQueueEntry>();
    public List<SpawnQueueEntry> docile = new List<SpawnQueueEntry>();

    public int ActiveCreatures { get { return spawned.Count; } }
    public int DocileCreatures { get { return dociles.Count; } }

    public void AddCreature(Creature creature)
    {
        creature.onEntityEvent += creature_onEntityEvent;
        spawned.Add(creature);
    }

    public void AddDocile(Creature creature)
    {
        creature.onEntityEvent += docile_onEntityEvent;
        dociles.Add(creature);
    }

    /// <summary>
    /// Returns true for every event; Remove leaves the list unchanged for an entity not in it.
    /// </summary>
    private bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (evt == EntityEvent.kill)
        {
            spawned.Remove(entity as Creature);
        }
        return true;
    }

    private bool docile_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (evt == EntityEvent.kill)
        {
            dociles.Remove(entity as Creature);
        }
        return true;
    }
}
