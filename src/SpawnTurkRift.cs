/*
 * Declares a small spawn-queue record and a rift behaviour that logs its start and removes itself
 * immediately in OnCreate. The two server-side handlers would react to entity events: the Turk
 * handler removes the rift on a murder or kill, and the crab handler decrements totalCrabs on each
 * murder.
 */
using System.Collections.Generic;
using UnityEngine;
using Jurassic;
using Jurassic.Library;
using LibNoise;

public class SpawnQueueEntry
{
    public string creatureGUID;
    public int spawnSize;
    public bool floor;
}

[Factory("Rifts", "SpawnTurk")]
public class SpawnTurk : RiftBehaviour
{
    private Creature turk;
    private Vector2 centerV2;

    private string questGUID = string.Empty;
    private List<PlayerEntity> activePlayers = new List<PlayerEntity>();
    private Timer playerSearchTimer = new Timer(5);

    private Timer updateTimer = new Timer(5d);

    private string enemyCrabGUID = "crab/black_crab";
    private int totalCrabs = 15;

    private Timer truceTimer = new Timer(10);

    public override void OnCreate()
    {
        Debug.Log("Starting spawn Turk " + rift.riftData.guid);

        // The rift is removed as soon as it is created, so nothing else happens during its
        // creation.
        rift.Remove(false);
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    bool creature_onTurkEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (gc.net.IsClient)
        {
            return true;
        }

        if (evt == EntityEvent.murdered || evt == EntityEvent.kill)
        {
            rift.Remove();
        }

        return true;
    }

    /// <summary>
    /// Counts down totalCrabs, which starts at 15, once per murdered crab. Plain kill events are
    /// not counted here, unlike in the Turk handler.
    /// </summary>
    bool creature_onCrabEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if (gc.net.IsClient)
        {
            return true;
        }

        if (evt == EntityEvent.murdered)
        {
            totalCrabs--;
        }

        return true;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
