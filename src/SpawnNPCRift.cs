using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spawns one NPC at the rift point and ends the rift when that NPC dies. The server also tracks
/// players near it.
/// </summary>
[FactoryAttribute("Rifts", "SpawnNPC")]
public class SpawnNPCRift : RiftBehaviour
{
    Creature creature;

    Vector2 centerV2;

    string questGUID = String.Empty;

    List<PlayerEntity> activePlayers = new List<PlayerEntity>();

    Timer playerSearchTimer = new Timer(5); //Every 5 seconds, check for new players
    Timer updateTimer = new Timer(1); //Every second, update the active players

    public override void OnCreate()
    {
        Debug.Log("SpawnNPC created: " + rift.riftData.guid);
        rift.lockTiles = false;
        rift.ShowCircle = false;

        //The center or origin of this rift as a single vector
        centerV2.x = rift.Point.x;
        // The centre is set before the client return, so both sides have it.
        centerV2.y = rift.Point.y;

        //Client doesn't need to do this
        if (gc.net.IsClient) return;

        //First check that we have an NPC valid GUID
        if (rift.riftData.npcGUID == string.Empty)
        {
            Debug.Log("No NPC creature GUID provided for the SpawnNPC rift!!");
            rift.Remove(false);
            return;
        }

        //Grab the effect attached to the rift
        string npcGuid = String.Empty;
        if (!rift.riftData.customData.getString("creatureGUID", out npcGuid, String.Empty))
        {
            Debug.Log("No CreatureGuid for SpawnNPCRift");
            rift.Remove(false);
            return;
        }

        //Attempt to spawn the rift NPC
        creature = rift.SafeSpawn(npcGuid, 0f, 25f, centerV2.x, centerV2.y);
        if (creature == null)
        {
            Debug.Log("Creature GUID creation failed for SpawnNPC Rift!");
            rift.Remove(false);
            return;
        }

        //Stop the cleanup NPC from removing the NPC instantly
        creature.allowAutoCleanup = false;

        //Rift will die if the NPC dies
        creature.onEntityEvent += creature_onEntityEvent;

        //We also grab the quest GUID pased in for kill interaction
        rift.riftData.customData.getString("questGUID", out questGUID, String.Empty);
    }

    public override void OnRemove()
    {
        base.OnRemove();

        //We need to kill the NPC quickly!
        if (creature != null)
            creature.kill();
    }

    //Rift will end if the NPC died
    bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        //We need to do this already for the client
        if (gc.net.IsClient) return true;

        //If it became murdered then remove the entity
        if (evt == EntityEvent.murdered || evt == EntityEvent.kill)
        {
            rift.Remove(false);
        }

        // Always returns true, whatever the event.
        return true;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        //Servers only
        if (gc.net.IsClient) return;

        //Check updates every second
        if (!updateTimer.expired()) return;
        // The search timer is checked only on one-second updates, so a search happens on the first
        // update after its five seconds have passed.
        updateTimer.reset();

        //We search for players periodically as this is quite expensive
        if (playerSearchTimer.expired())
        {
            //Reset the search timer
            playerSearchTimer.reset();

            // Returning here also skips the range pruning below.
            if (creature == null) return;

            //Iterate around the entities up to a maximum of 16 entities
            Entity[] entities = new Entity[16];
            // At most 16 entities are seen per search. Only the first `found` slots are read.
            int found = rift.world.getEntitiesInRange(creature.pos, rift.Range, null, ref entities);

            for (int i = 0; i < found; ++i)
            {
                //Search for any player types
                if (entities[i].entityTypeID == EntityType.Player)
                {
                    PlayerEntity user = (PlayerEntity)entities[i];

                    //If we don't currently have this user, add them to the local list
                    if (!activePlayers.Contains(user))
                    {
                        activePlayers.Add(user);
                    }
                }
            }
        }

        // Removals are gathered first because changing a List inside foreach throws
        // InvalidOperationException.
        List<PlayerEntity> removalPlayers = new List<PlayerEntity>();

        //Search every player and see if they're out of range
        foreach (PlayerEntity player in activePlayers)
        {
            //Check that the distance is out!
            if (Vector2.Distance(player.pos, centerV2) > rift.Range * 2
                && Vector2.Distance(player.pos, creature.pos) > rift.Range * 2)
            {
                //Store them for removal
                removalPlayers.Add(player);
            }
        }

        //Remove any players from the active list who are out of range
        foreach (PlayerEntity rem in removalPlayers)
        {
            activePlayers.Remove(rem);
        }
    }
}
