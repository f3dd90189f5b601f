/*
 * Runs a rift that, once an entity is in its range, debuffs players inside, spawns a starting
 * group of creatures and then more in waves, and turns egg creatures into egg-break creatures when
 * they die. OnCreate reads its settings from the rift data's custom data. OnUpdate then moves it
 * from Opening to Stable on a one-second tick, and OnRemove sets Removed and cleans up. Spawned
 * creatures and the optional platform creature report kills to creature_onEntityEvent. Spawning,
 * debuffs and phase changes happen only when gc.net.IsClient is false; clients only store the rift
 * position.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Factory("Rifts", "HazardZone")]
public class HazardZoneRift : RiftBehaviour {

    private SurvivalPlatform platform;


    /// <summary>
    /// Interval between debuff scans, replaced in OnCreate by DebuffDelay (default 5); it also
    /// gates the Opening-to-Stable check in OnUpdate.
    /// </summary>
    private Timer debuffTimer = new Timer(5);
    /// <summary>
    /// Limits OnUpdate's work to once per second.
    /// </summary>
    private Timer updateTimer = new Timer(1);

    private System.Random random = new System.Random();
    private bool murdered;
    private Vector2 centerV2;
    private string effectGUID;
    private Creature tempCreature;
    private string startingCreatureGUID;
    private string ongoingCreatureGUID;
    private string eggCreatureGUID;
    private string eggBreakCreatureGUID;

    /// <summary>
    /// Creatures spawned by this rift; OnUpdate prunes killed or zero-health entries, and OnRemove
    /// hands the rest back to auto cleanup.
    /// </summary>
    private List<Creature> spawnedCreatures = new List<Creature>();
    /// <summary>
    /// Set from OnGoingWaveDelay in OnCreate; each expiry while Stable spawns one ongoing creature.
    /// </summary>
    private Timer ongoingSpawnTimer = new Timer(0);

    public override void OnCreate() {
        Debug.Log("HAZARD RIFT CREATED: " + rift.riftData.guid);
        rift.lockTiles = false;
        rift.ShowCircle = false;

        centerV2.x = rift.Point.x;
        centerV2.y = rift.Point.y;

        var sourceDescription = string.Empty;
        rift.riftData.customData.getString("SourceDescriptionGUID", out sourceDescription, string.Empty);

        // Clients stop here, so the platform, GUIDs and timers are only configured on the server.
        if(gc.net.IsClient) { return; }

        var platformGUID = string.Empty;
        if(rift.riftData.customData.getString("HazardRiftHeadGUID", out platformGUID, string.Empty)) {
            // The platform is placed 2.5 left of the rift point and 3.5 off it on y; its events go
            // to the same handler as spawned creatures.
            var platformCreature = EGame.i.getCreatureFactory().Create(EGame.i.getDatabase().getTangible<CreatureData>(platformGUID), rift.world, rift.Point.x - 2.5f, rift.Point.y - 3.5f, false);
            platform = (platformCreature.script as SurvivalPlatform);
            platform.rift = rift;
            platform.scriptedEntity.onEntityEvent += creature_onEntityEvent;
        }

        rift.riftData.customData.getString("EffectGUID", out effectGUID, string.Empty);

        rift.riftData.customData.getString("StartingCreatureGUID", out startingCreatureGUID, string.Empty);
        rift.riftData.customData.getString("OnGoingSpawnCreatureGUID", out ongoingCreatureGUID, string.Empty);

        var tempInt = 0;
        // getInt writes the default 30 when the key is absent, so waves come every 30 seconds
        // unless overridden.
        rift.riftData.customData.getInt("OnGoingWaveDelay", out tempInt, 30);
        ongoingSpawnTimer.set(tempInt);

        rift.riftData.customData.getString("EggCreatureGUID", out eggCreatureGUID, string.Empty);
        rift.riftData.customData.getString("EggBreakCreatureGUID", out eggBreakCreatureGUID, string.Empty);

        var debuffDelay = 0f;
        rift.riftData.customData.getFloat("DebuffDelay", out debuffDelay, 5);
        debuffTimer.set(debuffDelay);
    }

    public override void OnPostLoad() {
        base.OnPostLoad();
        // A rift saved while Stable restarts in Opening, so it waits for an entity in range before
        // spawning its starting group again.
        if(GetPhase() == (int)Phase.Stable) {
            rift.SetPhase((int)Phase.Opening);
        }
    }

    public override void OnRemove() {
        // Set before the kills below so creature_onEntityEvent returns early and killing eggs here
        // spawns no egg-break creatures.
        rift.SetPhase((int)Phase.Removed);
        base.OnRemove();

        if(gc.net.IsClient) { return; }


        if(platform != null) {
            platform.scriptedEntity.kill();
        }

        for (int i = 0; i < spawnedCreatures.Count; i++) {
            if(spawnedCreatures[i] != null) {
                // Survivors are handed back to auto cleanup; only eggs are killed outright.
                spawnedCreatures[i].allowAutoCleanup = true;
                if(spawnedCreatures[i].data != null && spawnedCreatures[i].data.guid == eggCreatureGUID) {
                    spawnedCreatures[i].kill();
                }
            }
            
        }

    }

    public override void OnUpdate() {
        base.OnUpdate();
        if(gc.net.IsClient) { return; }
        if(!updateTimer.expired()) { return; }
        updateTimer.reset();



        // Removals are collected first so spawnedCreatures is not changed while it is being
        // walked.
        List<Creature> removeQueue = new List<Creature>();

        for (int i = 0; i < spawnedCreatures.Count; i++) {
                    if(spawnedCreatures[i]._killed || (spawnedCreatures[i].health == 0)) {
                        removeQueue.Add(spawnedCreatures[i]);
                    }

        }

        for (int i = 0; i < removeQueue.Count; i++ ) {
            spawnedCreatures.Remove(removeQueue[i]);
        }



        // Ongoing waves need the Stable phase and a non-empty GUID, and spawn one creature per
        // expiry within rift.Range.
        if((GetPhase() == (int)Phase.Stable) && ongoingSpawnTimer.expired() && (ongoingCreatureGUID != string.Empty)) {
            ongoingSpawnTimer.reset();
            tempCreature = rift.SafeSpawn(ongoingCreatureGUID, 0, rift.Range, 0, 0);
            if(tempCreature != null) {
                // Auto cleanup is off so the creature stays until OnRemove turns it back on.
                tempCreature.allowAutoCleanup = false;
                tempCreature.onEntityEvent += creature_onEntityEvent;
                spawnedCreatures.Add(tempCreature);
            }
        }

        // Stays 0 unless the debuff scan runs this tick, so the Opening check below is only
        // evaluated on debuff ticks.
        var numberOfEntities = 0;

        if(debuffTimer.expired()) {
            debuffTimer.reset();
        
            var entities = new Entity[16];
            // Counts every entity in range, not only players; only players receive the effect.
            numberOfEntities = rift.world.getEntitiesInRange(centerV2, rift.Range, null, ref entities);
            for (int i = 0; i < numberOfEntities; i++) {
                if(entities[i].entityTypeID == (int)EntityType.Player) {
                    var ePlayer = entities[i] as PlayerEntity;
                    if(effectGUID != string.Empty) {
                        ePlayer.statusEffects.ApplyEffect(effectGUID, entities[i], null);
                    }
             
                }
            }
        }

        // Any entity found in range opens the rift: it turns Stable, spawns the starting group and
        // restarts its lifetime at maxLifetime.
        if((GetPhase() == (int)Phase.Opening) && numberOfEntities > 0) {
            rift.SetPhase((int)Phase.Stable);
            this.SpawnStartingCreatures();
            rift.SetTimeLeft(rift.riftData.maxLifetime);
        }
    }


    /// <summary>
    /// Handles kill events from the platform and spawned creatures: when a creature whose data GUID
    /// matches eggCreatureGUID dies, egg-break creatures spawn at its position. Ignored on clients
    /// and after removal; returns true on every path.
    /// </summary>
    public bool creature_onEntityEvent(Entity entity, EntityEvent evt, object parameter)
    {
        if(gc.net.IsClient) {return true;}
        if(GetPhase() == (int)Phase.Removed) { return true; }
        if (evt == EntityEvent.kill)
        {
            if (entity.entityTypeID == (int)EntityType.Creature)
            {
                tempCreature = (entity as Creature);
                if(tempCreature.data.guid == eggCreatureGUID) {
                        SpawnEggBreak(entity.pos, entity.wasMurdered); 
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Spawns between StartingMinCount and StartingMaxCount creatures inclusive; the defaults give
    /// Next(1, 6), so 1 to 5. System.Random.Next throws if the minimum exceeds the maximum plus
    /// one.
    /// </summary>
    private void SpawnStartingCreatures() {
        Debug.Log("hazard: " + GetPhase());
        if(startingCreatureGUID != string.Empty) {
            var randMin = 0;
            rift.riftData.customData.getInt("StartingMinCount", out randMin, 1);
            var randMax = 0;
            rift.riftData.customData.getInt("StartingMaxCount", out randMax, 5);
            var amount = random.Next(randMin, randMax + 1);
            for (int i = 0; i < amount; i++) {
                tempCreature = rift.SafeSpawn(startingCreatureGUID, 0, rift.Range, 0, 0);
                if(tempCreature != null) {
                    tempCreature.allowAutoCleanup = false;
                    tempCreature.onEntityEvent += creature_onEntityEvent;
                    spawnedCreatures.Add(tempCreature);
                }
            }
        }

        // Ensures at least the Stable phase after the starting group.
        if(GetPhase() < (int)Phase.Stable) { rift.SetPhase((int)Phase.Stable); }
        
    }

    /// <summary>
    /// Spawns egg-break creatures within 1 unit of eggBreakPos; the maximum count depends on
    /// whether the egg was murdered.
    /// </summary>
    private void SpawnEggBreak(Vector2 eggBreakPos, bool murdered) {

        var randMin = 1;
        var randMax = 2;

        //== FIRST CHECK FOR HOW MANY TO SPAWN

        rift.riftData.customData.getInt("EggMinCount", out randMin, 1);

        //== NOW IF THE EGG WAS MURDED

        if(murdered) {
            // With defaults, a murdered egg gives Next(1, 3), so 1 or 2 creatures, and any other
            // death gives Next(1, 4), so 1 to 3.
            rift.riftData.customData.getInt("EggMaxCountMurdered", out randMax, 2);
        } else {
            rift.riftData.customData.getInt("EggMaxCount", out randMax, 3);
        }

        var amount = random.Next(randMin, randMax + 1);
        for (int i = 0; i < amount; i++) {
            tempCreature = rift.SafeSpawn(eggBreakCreatureGUID, 0, 1, eggBreakPos.x, eggBreakPos.y);
            if(tempCreature != null) {
                // Unlike starting and wave creatures, these keep the auto cleanup setting they
                // spawn with.
                tempCreature.onEntityEvent += creature_onEntityEvent;
                spawnedCreatures.Add(tempCreature);
            }
        }

    }


}
