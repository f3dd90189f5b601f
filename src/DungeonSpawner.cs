/*
 * Spawns and tracks at most one creature per spawner placeable in a dungeon room. The creature is
 * either a fixed one named in the "spawn" custom data or one the dungeon picks for the room and
 * the spawner's dry flag. That creature is killed when no players remain in the world or the
 * spawner is deallocated. DoSpawnWave separately creates a creature from a comma-separated wave
 * list in the same key, which the editor UI edits.
 */
using System;
using UnityEngine;

[Factory("Placeables", "DungeonSpawner")]
public class DungeonSpawner : PlaceableScript
{
    /// <summary>
    /// The creature this spawner keeps alive; cleared once found killed, so the next player entry
    /// can spawn again.
    /// </summary>
    private Creature creature = null;

    public override void OnDungeonPlayerEnter(PlayerEntity player)
    {
        // Pushes this spawner's next update 20.0 ahead, as OnUpdate also does each time it runs.
        placeable.world.placeableLayer.DelayUpdate(placeable, 20.0d);
        if (creature != null && creature._killed)
        {
            creature = null;
        }
        if(creature != null) {
            return;
        }

        //If this spawner has a creature tied to it, create it
        string creatureGUID = string.Empty;
        // A fixed creature GUID takes priority over the dungeon's random choice.
        if (placeable.customData.get<string>("spawn", out creatureGUID))
        {
            creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID),
                placeable.world, placeable.Middle.x, placeable.Middle.y, false);
            if (creature == null) { Debug.Log("Missing/Invalid Creature GUID for spawner: " + creatureGUID); return; }
            // Auto cleanup is turned off so the creature's lifetime is left to this spawner's
            // OnUpdate and OnDeallocated.
            creature.allowAutoCleanup = false;
            return;
        }
        
        //Otherwise, create random creatures dictated by the dungeondata for this instance of the spawner
        EdgeAlternateWorld world = placeable.world as EdgeAlternateWorld;
        if (world == null)
        {
            return;
        }
        if(world.dungeonID == 0) {
            return;
        }

        Dungeon dungeon = EGame.i.getOverworld().dungeonManager.GetDungeon(world.dungeonID);
        if (dungeon == null) { return; }

        // Random spawning is skipped when any player entity is already in the world.
        for (int i = 0; i < placeable.world.entities.Count; i++)
        {
            if(placeable.world.entities[i] == null) {
                continue;
            }
            if(placeable.world.entities[i].entityTypeID == EntityType.Player) {
                return;
            }
        }
        
        bool spawnerIsDry = false;
        placeable.customData.get<bool>("isdry", out spawnerIsDry);
        // The dungeon picks the spawn from the room ID and whether this spawner is marked dry.
        SpawnData spawnData = dungeon.GetRoomSpawner(spawnerIsDry, world.roomID);
        if (spawnData == null) { return; }

        creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(spawnData.creatureGUID),
                placeable.world, placeable.Middle.x, placeable.Middle.y, false);
        if (creature == null) { Debug.Log("Missing/Invalid Creature GUID for spawner: " + spawnData.creatureGUID); return; }
        creature.allowAutoCleanup = false;
    }

    public Creature DoSpawnWave(int waveIndex)
    {
        string creatureGUID = string.Empty;
        // A "spawn" value without commas is a single fixed creature, not a wave list, so no wave
        // is spawned.
        if (placeable.customData.get<string>("spawn", out creatureGUID) && !creatureGUID.Contains(","))
        {
            return null;
        }

        if(creatureGUID == null || creatureGUID == string.Empty) {
            return null;
        }

        string[] creatureWaves = creatureGUID.Split(',');
        // With "a,b,c", wave index 1 spawns b; negative or past-the-end indices give null.
        if(waveIndex < 0 || waveIndex >= creatureWaves.Length) {
            return null;
        }

        creatureGUID = creatureWaves[waveIndex];
        // This creature is returned to the caller and not stored in the creature field, so
        // OnUpdate does not manage it.
        Creature creature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID), placeable.world, placeable.Middle.x, placeable.Middle.y, false);
        return creature;
    }

    public override void OnVisibleUpdate()
    {
        // The spawner is drawn only in the local player's debug view mode; otherwise it has no
        // animation.
        placeable.currentAnimation = EGame.i.getLocalPlayer().debugViewMode ? placeable.animations["debug"] : null;
    }

    public override void OnUpdate()
    {
        placeable.world.placeableLayer.DelayUpdate(placeable, 20.0d);
        // Only non-client peers manage the creature's lifetime.
        if (gc.net.IsClient) return;

        if (creature == null)
        {
            return;
        }
        else if (creature._killed)
        {
            creature = null;
            return;
        }

        for (int i = 0; i < placeable.world.entities.Count; i++)
        {
            if (placeable.world.entities[i] == null)
            {
                continue;
            }
            if (placeable.world.entities[i].entityTypeID == EntityType.Player)
            {
                return;
            }
        }

        //If there are no players in the world, kill the creature
        creature.kill();
    }

    public override void OnDeallocated()
    {
        // Kills the tracked creature so it does not outlive its spawner.
        if (creature != null)
        {
            creature.kill();
        }
        base.OnDeallocated();
    }

    public override void DoCustomEditorUI(Placeable placeable)
    {
        GUILayout.BeginVertical(GUI.skin.box);

        string spawnString = string.Empty;
        // Makes sure the "spawn" key exists so later reads find a string.
        if (!placeable.customData.get<string>("spawn", out spawnString))
        {
            placeable.customData.set("spawn", String.Empty);
            spawnString = String.Empty;
        }

        string[] waves = null;
        if (spawnString.Contains(","))
        {
            waves = spawnString.Split(',');
        }
        else
        {
            waves = new string[1] { spawnString };
        }

        GUILayout.Label("Wave(s)", new GUILayoutOption[0]);

        bool changed = false;
        for (int i = 0; i < waves.Length; i++)
        {
            string newSpawnRule = GUILayout.TextField(waves[i]);
            if (newSpawnRule != waves[i])
            {
                waves[i] = newSpawnRule;
                changed = true;
            }
        }

        GUILayout.BeginHorizontal();
        // Remove drops the last wave but never the only one.
        if (GUILayout.Button("Remove", new GUILayoutOption[0]) && waves.Length > 1)
        {
            string[] newWaves = new string[waves.Length - 1];
            Array.Copy(waves, newWaves, newWaves.Length);
            waves = newWaves;
            changed = true;
        }
        if (GUILayout.Button("Add", new GUILayoutOption[0]))
        {
            // Add appends an empty slot after copying the existing waves.
            string[] newWaves = new string[waves.Length + 1];
            Array.Copy(waves, newWaves, waves.Length);
            waves = newWaves;
            changed = true;
        }
        GUILayout.EndHorizontal();

        if (changed)
        {
            string final = string.Empty;
            // Waves are joined with commas, so a and b give "a,b". A single wave is stored as is,
            // which DoSpawnWave treats as a fixed creature.
            if (waves.Length > 1)
            {
                for (int i = 0; i < waves.Length; i++)
                {
                    final += waves[i];
                    if (i != waves.Length - 1)
                    {
                        final += ",";
                    }
                }
            }
            else
            {
                final = waves[0];
            }
            placeable.customData.set("spawn", final);
        }

        GUILayout.EndVertical();
    }

    public override string GetHoverText()
    {
        // An empty string gives the spawner no hover text.
        return string.Empty;
    }
}
