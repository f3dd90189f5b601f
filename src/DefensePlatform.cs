/*
 * Runs the creature a defense rift protects. init sets its health, collision and faction, and on
 * the server reads up to three creature waves from custom data. OnActivated, on the server, starts
 * the defense once: it sets the rift timer and phase and notifies DefenseRift. After that, update
 * counts down and calls SpawnWave for each wave in turn. It also moves the platform after its
 * first activator or back to its starting spot. murdered and onKill decide which death animation
 * plays.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Lidgren.Network;

[FactoryAttribute("Creatures", "DefensePlatform")]
public class DefensePlatform : BaseCreature
{
    /// <summary>
    /// Three slots indexed by CreatureWaveTime; a slot stays null when its configuration keys are
    /// missing.
    /// </summary>
    private CreatureWave[] waves = new CreatureWave[3];
    /// <summary>
    /// Every creature spawned by any wave, accumulated across all waves.
    /// </summary>
    private List<Creature> creatures = new List<Creature>();

    public Rift rift;
    private float waveTime;
    private float timeTillWave;

    private bool active;
    private bool wasMurdered;

    private CreatureWaveTime currentWave;

    private CreatureData creatureData;

    private Vector2 startingPos;

    
    private PlayerEntity followTarget;

    public override void init()
    {
        base.init();
        creatureData = (CreatureData)scriptedEntity.data;
        // The offset is minus half the size, so the 3×5 box is centred on pos.
        scriptedEntity.size = new Vector2(3, 5);
        scriptedEntity.offset = new Vector2(-1.5f, -2.5f);
        scriptedEntity.maxHealth = creatureData.Health;
        scriptedEntity.health = scriptedEntity.maxHealth;

        scriptedEntity.collides = Collides.Fixed;
        scriptedEntity.ignoreTerrain = false;
        ((Creature)scriptedEntity).allowKnockback = false;
        ((Creature)scriptedEntity).allowAutoCleanup = false;
        scriptedEntity.mask = CollisionType.A;
        // Faction 1 is also re-applied at the start of every update.
        scriptedEntity.factionID = 1;

        // WaveTime defaults to 10, but the first wave always comes 10 after activation regardless.
        creatureData.customData.getFloat("WaveTime", out waveTime, 10);
        timeTillWave = 10.0f;

        // Waves are read only on the server, so on clients every slot stays null.
        if (!gc.net.IsClient)
        {
            // Get Waves
            for (int i = 0; i < waves.Length; i++)
            {
                string waveName = String.Empty;
                int spawnAmount = 0;

                // Wave i uses the keys Creature(i+1) and CreatureAmount(i+1), and is created only
                // when both lookups succeed.
                if (creatureData.customData.getString("Creature" + (i + 1), out waveName, String.Empty)
                    && creatureData.customData.getInt("CreatureAmount" + (i + 1), out spawnAmount, 0))
                {
                    waves[i] = new CreatureWave();
                    waves[i].creatureData = EGame.i.getDatabase().getTangible<CreatureData>(waveName);
                    waves[i].amount = spawnAmount;
                }
            }
        }

        startingPos = scriptedEntity.pos;
    }

    public override void OnActivated(PlayerEntity activator)
    {
        if (gc.net.IsClient)
        {
            return;
        }

        // The first activator becomes the follow target. Once update clears it, the next activator
        // takes over.
        if(followTarget == null)
        {
            followTarget = activator;
        }

        // Later activations can only set the target; the start runs once.
        if (active)
        {
            return;
        }

        active = true;
        Start();
        ((DefenseRift)rift.Script).OnPlatformActivated(activator);
    }

    private void Start()
    {
        // The rift gets 4.5 wave intervals of time; a WaveTime of 10 gives 45.
        active = true;
        
        // Give us wave time plus a bit
        rift.SetTimeLeft(waveTime * (2 + 2.5f));
        rift.SetPhase(2);
        rift.ShowCircle = true;

        rift.winOnTimeOut = true;
    }

    static System.Random random = new System.Random();

    public override void update()
    {
        // Faction and target faction are re-asserted every frame before the base creature update.
        scriptedEntity.factionID = 1;
        targetFactionID = 2;

        base.update();
        
        if(!active)
        {
            return;
        }

        // The countdown runs only after activation and uses frame time.
        timeTillWave -= Time.deltaTime;

        if (timeTillWave < 0)
        {
            // Each expiry spawns the current wave and restarts the countdown, so WaveTime 10 gives
            // waves at 10, 20 and 30. After Finale the countdown is set to 1000000 and the wave
            // index stops advancing.
            SpawnWave(currentWave);
            timeTillWave = waveTime;
            if (currentWave == CreatureWaveTime.Finale)
            {// set time to maximum
                timeTillWave = 1000000;
            }
            else
            {
                currentWave = (CreatureWaveTime)((int)currentWave + 1);
            }
        }

        Vector2 direction = Vector2.zero;

        // With no target, the platform returns to its start at speed 5 through terrain and stops
        // within 5 units.
        if (followTarget == null)
        {
            scriptedEntity.ignoreTerrain = true;
            if (Vector2.Distance(scriptedEntity.pos, startingPos) > 5)
            {
                direction = startingPos - scriptedEntity.pos;
                scriptedEntity.vel = direction.normalized * 5;
            }
            else
            {
                scriptedEntity.vel = Vector2.zero;
            }
        }
        else
        {
            // The target is dropped once it is more than rift.Range from the starting spot,
            // measured from there rather than from the platform.
            if (Vector2.Distance(followTarget.pos, startingPos) > rift.Range)
            {
                followTarget = null;
            }
            else
            {
                scriptedEntity.ignoreTerrain = false;
                // While it has a target, the platform follows at speed 5 with terrain collision
                // and holds still within 10 units.
                if (Vector2.Distance(followTarget.pos, scriptedEntity.pos) > 10)
                {
                    direction = followTarget.pos - scriptedEntity.pos;
                    scriptedEntity.vel = direction.normalized * 5;
                }
                else
                {
                    scriptedEntity.vel = Vector2.zero;
                }
            }
        }
    }

    public override void murdered(Entity murderer)
    {
        // onKill reads this flag to choose the death sprite.
        wasMurdered = true;
    }

    public override void onKill()
    {
        // Murdered uses the Die sheet and any other death uses Bones; both are nine frames at
        // 0.085.
        if (wasMurdered)
        {
            deathEffect = new AnimationEffect(scriptedEntity.pos.x, scriptedEntity.pos.y,
                                      "Sprites/Creatures/" + creatureData.sprite + "Die", 160, 192, 0.085f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
        }
        else
        {
            deathEffect = new AnimationEffect(scriptedEntity.pos.x, scriptedEntity.pos.y,
                                    "Sprites/Creatures/" + creatureData.sprite + "Bones", 160, 192, 0.085f, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, false);
        }

        base.onKill();
    }

    public List<Creature> SpawnWave(CreatureWaveTime wave)
    {
        // Returns null for an unset slot, an already-spawned wave, or a wave with no creature
        // data.
        if(waves[(int)wave] == null)
        {
            return null;
        }
        if (waves[(int)wave].spawned)
        {
            return null;
        }
        // The wave is marked spawned before the data check, so a wave lacking creature data is
        // never retried.
        waves[(int)wave].spawned = true;

        if(waves[(int)wave].creatureData == null)
        {
            return null;
        }
        
        // Spawn x amount of creatures
        for (int i = 0; i < waves[(int)wave].amount; i++)
        {
            // A spawn that returns null is skipped, so fewer than amount creatures may appear.
            Creature creature = rift.SafeSpawn(waves[(int)wave].creatureData.guid, 10, 20, scriptedEntity.pos.x, scriptedEntity.pos.y);
            if(creature != null)
            {
                BaseCreature creatureScript = (BaseCreature)creature.script;
                // Each spawned creature starts with 25 hate toward the platform.
                creatureScript.AddHate(scriptedEntity, 25);
                creatures.Add(creature);
            }
        }

        // Returns the whole accumulated list, not just this wave's creatures.
        return creatures;
    }
}
