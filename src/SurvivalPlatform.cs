/*
 * A scripted creature for a survival event that spawns up to three configured waves of creatures
 * through its rift at a fixed interval. init reads WaveTime (default 10) and, on non-clients only,
 * each wave from the custom data keys Wave_Creature1..3 and Wave_Amount1..3; a wave needs both
 * keys. Start activates the countdown and sets the rift's time left to six wave intervals. update,
 * on non-clients only, counts down and at each interval advances the rift phase and spawns the
 * current wave, until currentWave reaches Finale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Factory("Creatures", "SurvivalPlatform")]
public class SurvivalPlatform : BaseCreature
{
    public Rift rift;

    private float waveTime;
    private float timeTillWave;
    private bool active;
    private bool wasMurdered;

    public PlayerEntity activatingPlayer;

    private static System.Random random = new System.Random();

    private CreatureWaveTime currentWave;

    private CreatureData creatureData;

    private CreatureWave[] waves = new CreatureWave[3];

    public override void init()
    {
        base.init();

        this.creatureData = (CreatureData)this.scriptedEntity.data;

        this.scriptedEntity.size = new Vector2(3f, 5f);
        // The offset is minus half the size, which centres the 3×5 box on the position.
        scriptedEntity.offset = new Vector2(-1.5f, -2.5f);
        scriptedEntity.maxHealth = creatureData.Health;
        scriptedEntity.health = scriptedEntity.maxHealth;
        scriptedEntity.collides = Collides.Never;
        scriptedEntity.ignoreTerrain = true;
        (scriptedEntity as Creature).allowKnockback = false;
        (scriptedEntity as Creature).allowAutoCleanup = false;
        scriptedEntity.mask = CollisionType.None;
        scriptedEntity.factionID = (int)Faction.Player;

        this.creatureData.customData.getFloat("WaveTime", out this.waveTime, 10f);
        this.timeTillWave = this.waveTime;

        if (!gc.net.IsClient)
        {
            for (int i = 0; i < waves.Length; i++)
            {
                string creatureGUID = string.Empty;
                int amount = 0;

                bool has_GUID = this.creatureData.customData.getString("Wave_Creature" + (i + 1), out creatureGUID, string.Empty);
                // The amount is read only when a creature guid exists; a wave missing either key
                // leaves its slot null, and SpawnWave skips it.
                bool has_Amount = has_GUID && this.creatureData.customData.getInt("Wave_Amount" + (i + 1), out amount, 0);

                if (has_GUID && has_Amount)
                {
                    this.waves[i] = new CreatureWave();
                    this.waves[i].creatureData = EGame.i.getDatabase().getTangible<CreatureData>(creatureGUID);
                    this.waves[i].amount = amount;
                }
            }
        }
    }

    public void Start()
    {
        this.active = true;
        // With the default WaveTime of 10, the rift gets 60.
        this.rift.SetTimeLeft(this.waveTime * 6f);
    }

    public override void update()
    {
        base.update();

        if (gc.net.IsClient)
            return;

        if (active && this.currentWave != CreatureWaveTime.Finale)
        {
            this.timeTillWave -= Time.deltaTime;

            if (this.timeTillWave < 0)
            {
                // The phase is one more than the wave index, so wave 0 sets phase 1; the
                // post-increment spawns the current wave before advancing to the next.
                this.rift.SetPhase(1 + (int)this.currentWave);
                SpawnWave(this.currentWave++);
                this.timeTillWave = this.waveTime;
            }

        }
    }

    public override void murdered(Entity murderer)
    {
        wasMurdered = true;
    }

    public override void onKill()
    {
        base.onKill();
    }

    public List<Creature> SpawnWave(CreatureWaveTime wave)
    {
        // Returns null when the wave is not configured, was already spawned, or has no creature
        // data.
        if (this.waves[(int)wave] == null)
            return null;

        if (this.waves[(int)wave].spawned)
            return null;

        // Marked before the data check, so a wave whose creature lookup failed still counts as
        // used and is never retried.
        this.waves[(int)wave].spawned = true;

        if (this.waves[(int)wave].creatureData == null)
            return null;

        List<Creature> creatures = new List<Creature>();

        for (int i = 0; i < this.waves[(int)wave].amount; i++)
        {
            // Each creature is placed along random.Direction() at a distance from
            // random.Range(10f, 20f) around the platform.
            Vector2 position = this.scriptedEntity.pos + random.Direction() * random.Range(10f, 20f);

            Creature creature = this.rift.SafeSpawn(this.waves[(int)wave].creatureData.guid, 0f, 10f, position.x, position.y);

            // Failed spawns are skipped, so the returned list can hold fewer creatures than the
            // wave amount.
            if (creature != null)
            {
                this.rift.RegisterCreature(creature);
                creatures.Add(creature);
            }
        }
        return creatures;
    }
}
