/*
 * Placeable script that keeps one creature alive at its placeable's middle, registered with the
 * Placeables factory as NPCSpawner. Spawn runs on wake while active, on a predefined event, and
 * when a dungeon player enters while no player is in the world. It reads the creature guid from
 * the placeable's customData and does nothing while the current creature lives. Sleep,
 * deactivation and removal hand the creature to auto cleanup; deallocation kills it.
 */
using UnityEngine;
using LibNoise;
using System;

using Jurassic;
using Jurassic.Library;



[Factory("Placeables", "NPCSpawner" )]
public class NPCSpawner : PlaceableScript
{
    /// <summary>
    /// The single creature this spawner owns; Spawn clears it once the creature is dead.
    /// </summary>
    Creature creature = null;
    /// <summary>
    /// Predefined events toggle this; when it is false, Wake does not spawn.
    /// </summary>
    public bool active = true;

    #region PreDefinedEvent

    public override void OnPredefinedEventActivate(PredefinedEvent evt)
    {
        active = true;
        Spawn();
    }

    public override void OnPredefinedEventDeactivate(PredefinedEvent evt)
    {
        base.OnPredefinedEventDeactivate(evt);
        active = false;
        if (creature != null)
        {
            creature.allowAutoCleanup = true;
        }
    }
    #endregion

    #region InitializeCreature
    public override void Wake(float sleepLength)
    {
        if (active)
            Spawn();
    }

    public override void Sleep()
    {
        if (creature != null)
        {
            creature.allowAutoCleanup = true;
        }
    }

    void Spawn()
    {
        // Clients never spawn.
        if (gc.net.IsClient)
            return;

        if (creature != null)
        {
            // A killed creature, or one at zero health, is forgotten so that a replacement can be
            // made.
            if (creature._killed || creature.health == 0)
            {
                creature = null;
            }
        }

        if (creature != null)
            return;

        string cre = string.Empty;
        string schem = string.Empty;
        placeable.customData.get("CreatureGUID", out cre);
        // Optional: names a schematic whose presence in the overworld's global schematics retires
        // this spawner.
        placeable.customData.get("SchematicChangeGlobal", out schem);
        if (cre == string.Empty)
        {
            Debug.Log("No creatured Guid found for placeable");
            return;
        }
        if (schem != string.Empty)
        {
            SchematicData data = EGame.i.getDatabase().getTangible<SchematicData>(schem);
            if (data != null)
            {
                EdgeOverworld overworld = EGame.i.getOverworld();
                if (overworld.globalSchematics.Contains(data))
                {
                    // Once that schematic is global, the placeable removes itself and no creature
                    // is spawned.
                    placeable.world.placeableLayer.DelayedRemovedPlaceable(placeable);
                    return;
                }
            }
        }
        creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(cre), placeable.world,
            placeable.Middle.x, placeable.Middle.y, true);

        if (creature == null)
        {
            Debug.Log("Could not create creature::Guid::" + cre);
            return;
        }
        // Held back from auto cleanup while this spawner owns it; Sleep, OnRemoved and
        // deactivation set it back to true.
        creature.allowAutoCleanup = false;
    }

    public override void OnDungeonPlayerEnter(PlayerEntity player)
    {
        EdgeAlternateWorld world = placeable.world as EdgeAlternateWorld;

        if (world == null)
            return;

        if (world.dungeonID == 0)
            return;

        Dungeon dungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(world.dungeonID);

        if (dungeon == null)
            return;

        // Any Player entity already in this world's entity list cancels the spawn.
        for (int i = 0; i < placeable.world.entities.Count; i++)
        {
            if (placeable.world.entities[i] == null)
                continue;

            if (placeable.world.entities[i].entityTypeID == EntityType.Player)
                return;
        }
        Spawn();
    }
    #endregion

    public override void OnVisibleUpdate()
    {
        // The marker animation shows only while the local player's debug view mode is on.
        placeable.currentAnimation = EGame.i.getLocalPlayer().debugViewMode ? placeable.animations["on"] : null;
    }

    public override void OnDeallocated()
    {
        if (creature != null)
            creature.kill();
    }

    public override void OnRemoved()
    {
        if (creature != null)
            creature.allowAutoCleanup = true;
    }
}
