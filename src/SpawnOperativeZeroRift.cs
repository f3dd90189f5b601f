/*
 * Spawns the current step of a quest chain at the rift centre and keeps the rift open until that
 * step's overworld flag turns true. On the server, OnCreate picks the first of four steps whose
 * flag is still false. It then spawns that step's creature and hooks its events, so the creature's
 * death removes the rift. OnUpdate rechecks the chosen flag whenever updateTimer expires and
 * maintains a list of players near the creature. Clients only record the centre point and return
 * early from every method that changes state, so all decisions are made on the server.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using Jurassic;
using Jurassic.Library;
using LibNoise;

/// <summary>
/// This rift spawns the next character of the operative zero quest line and stays until the matching overworld flag is set.
/// </summary>
[Factory("Rifts", "SpawnOperativeZero")]
public class SpawnOperativeZeroRift : RiftBehaviour
{
    /// <summary>
    /// The spawned quest creature. It stays null on clients and when the spawn fails. OnUpdate uses
    /// its position, and OnRemove kills it.
    /// </summary>
    private Creature creature;
    private Vector2 centerV2;

    private string questGUID = string.Empty;
    private List<PlayerEntity> activePlayers = new List<PlayerEntity>();
    private Timer playerSearchTimer = new Timer(5);
    private Timer updateTimer = new Timer(1d);
    /// <summary>
    /// The overworld flag that OnCreate chose to watch. It is empty if OnCreate found no unfinished
    /// step.
    /// </summary>
    private string currentFlag = string.Empty;

    public override void OnCreate()
    {
        Debug.Log("Starting operative zero rift " + rift.riftData.guid);

        // Tile locking and the circle display are switched off before the client check, so clients
        // apply these settings too.
        rift.lockTiles = false;
        rift.ShowCircle = false;
        centerV2.x = rift.Point.x;
        centerV2.y = rift.Point.y;

        // Clients stop here: choosing a step, spawning and event handling all happen only on the
        // server.
        if (gc.net.IsClient)
        {
            return;
        }

        string path = string.Empty;
        // paths and questData are parallel arrays in quest order. The creature at index i is
        // spawned while flag i is not yet true. For example, if the first two flags are true and
        // the third is false, "Overworld/newsystemarrival" spawns and
        // "startallcrabsarequestonquest" is watched.
        string[] paths = new string[]
        {
          "Overworld/operativezeroone",
          "Overworld/operativezerotwo",
          "Overworld/newsystemarrival",
          "Overworld/finalspaceship",
        };

        string[] questData = new string[]
         {
          "crabpopsnotquest",
          "allcrabsareopersativenotquest",
          "startallcrabsarequestonquest",
          "operativezerotwomissiondone",
        };


        for (int i = 0; i < paths.Length; i++)
        {
            bool flag = false;

            // A step counts as finished only when its flag reads true. The first unfinished step
            // wins and the loop stops.
            EGame.i.getOverworld().customData.get<bool>(questData[i], out flag);
            if (!flag)
            {
                path = paths[i];
                currentFlag = questData[i];
                break;
            }
        }

        // No step was left unfinished, so there is nothing to spawn and the rift removes itself.
        if (path == string.Empty)
        {
            Debug.Log("The quest dialog has either not started or is already complete");
            rift.Remove();
            return;
        }

        creature = rift.SafeSpawn(path, 0, 25, centerV2.x, centerV2.y);

        if (creature == null)
        {
            Debug.Log("Failed to spawn " + path + ". This rift file is seriously broken!");
            rift.Remove();
            return;
        }

        // Automatic cleanup is turned off for this creature. Its lifetime is tied to the rift
        // through OnRemove and the event handler below instead.
        creature.allowAutoCleanup = false;
        creature.onEntityEvent += creature_onEntityEvent;

        rift.riftData.customData.getString("@quest_id", out questGUID, "");
    }

    public override void OnRemove()
    {
        base.OnRemove();

        // The creature is null on clients and after a failed spawn, so the kill call is guarded.
        if (creature != null)
        {
            creature.kill();
        }
    }

    /// <summary>
    /// Server-side handler: a murder or kill event on the quest creature ends the rift. The handler
    /// returns true in every case.
    /// </summary>
    bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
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

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (gc.net.IsClient)
        {
            return;
        }

        // The work below runs only when updateTimer has expired, not on every frame.
        if (!updateTimer.expired())
        {
            return;
        }

        updateTimer.reset();

        // Reached only if OnCreate chose no flag; the rift then removes itself.
        if (currentFlag == string.Empty)
        {
            Debug.Log("Miss-configured arrival path. Quiting!");
            rift.Remove();
            return;
        }

        bool playerInZone = false;

        EGame.i.getOverworld().customData.get<bool>(currentFlag, out playerInZone);

        if (playerInZone == true)
        {
            Debug.Log("The player has completed the dialog, removing rift!");
            rift.Remove(true);
            return;
        }

        // On its own slower timer, the rift scans for entities in range of the creature's position
        // and adds any players not yet listed, with no duplicates.
        if (playerSearchTimer.expired())
        {
            playerSearchTimer.reset();
            // A fixed buffer of 16 entities is filled by getEntitiesInRange, which returns how
            // many entries are valid.
            Entity[] entities = new Entity[16];
            int count = rift.world.getEntitiesInRange(creature.pos, rift.Range, null, ref entities);

            for (int i = 0; i < count; i++)
            {
                if (entities[i].entityTypeID != EntityType.Player)
                {
                    continue;
                }

                PlayerEntity player = (PlayerEntity)entities[i];

                if (!activePlayers.Contains(player))
                {
                    activePlayers.Add(player);
                }
            }
        }

        // Players to drop are collected first and removed afterwards, because removing inside the
        // index loop would skip the next entry.
        List<PlayerEntity> remove = new List<PlayerEntity>();

        for (int i = 0; i < activePlayers.Count; i++)
        {
            // A player is dropped only when farther than twice the range from both the rift centre
            // and the creature. With Range 10, a player 25 units from the centre but 15 from the
            // creature stays in the list.
            if (Vector2.Distance(activePlayers[i].pos, centerV2) > rift.Range * 2 && Vector2.Distance(activePlayers[i].pos, creature.pos) > rift.Range * 2)
            {
                remove.Add(activePlayers[i]);
            }
        }

        for (int i = 0; i < remove.Count; i++)
        {
            activePlayers.Remove(remove[i]);
        }
    }
}
