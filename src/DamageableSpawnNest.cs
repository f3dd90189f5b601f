using System.Linq;
using System.IO;
using Lidgren.Network;
using UnityEngine;
using Jurassic.Library;
[FactoryAttribute("Placeables", "DamageableSpawnNest")]
/// <summary>
/// A spawn nest is a type of hazard placeable that continually spawns crersures and fires off orthogonal projectiles periodically.
/// It may be destroyed to spawn more creatures in rapid succession, however.
/// It also spawns creatures when initially heard. This makes destroying it incredibly difficult.
/// </summary>
public class DamageableSpawnNest : PlaceableScript
{
    private CreatureData creatureData;
    private Timer spawnTimer = new Timer(2); // this governs the periodic spawns

    private Timer waitSpawner = new Timer(20); // this timer must be awakened first for this to spawn. keep it around 20seconds to be safe.
    private bool hasWakeSpawned = false;

    private Timer projectileTimer = new Timer(2); // this governs the periodic projectile spawns
    private string projectileGUID = string.Empty;
    private int pDir;
    private int pDamage;
    private int pVel;
    private bool removed = false;
    /// <summary>
    /// Returns early when there is no EGame instance, leaving the defaults in place.
    /// </summary>
    public override void OnInit()
    {
        if (EGame.i == null)
            return;

        int timer = placeable.data.GetCustomInt("spawnTimer");
        if (timer != 0)
            spawnTimer.set(timer);

        string creature = string.Empty;
        // Per-placeable custom data overrides the data definition's "creature". "none" leaves
        // creatureData null, which turns off all creature spawning.
        if (!placeable.customData.get("creature", out creature))
            creature = placeable.data.GetCustomString("creature");
        if (creature == string.Empty)
            UnityEngine.Debug.LogError("DamageableSpawnNest for guid " + placeable.data.guid + " is missing the custom 'creature' data field! It needs to be to function.");
        if (creature != "none")
        {
            creatureData = EGame.i.getDatabase().getTangible<CreatureData>(creature);
            if (creatureData == null)
                UnityEngine.Debug.LogError("DamageableSpawnNest for guid " + placeable.data.guid + " cannot find creature " + creature);
        }

        if (placeable.data.maxHealth == 0)
            UnityEngine.Debug.LogError("DamageableSpawnNest for guid " + placeable.data.guid + " does not have data.maxHealth set to be greater than 0! Please set it.");


        // it's best to set these per-placeable, due to the large amount of data.
        placeable.customData.get("projectile", out projectileGUID);
        // get leaves defaults when a key is missing or stored as another type, so these fall back
        // to 0.
        placeable.customData.get("pDir", out pDir);
        placeable.customData.get("pDamage", out pDamage);
        placeable.customData.get("pVel", out pVel);
        // 0 also covers a missing entry, in which case the speed is 40.
        if (pVel == 0)
            pVel = 40;

        float timer2 = 0.0f;
        // Only a value stored as a float is picked up; an int under pCount leaves the default
        // interval of 2.
        placeable.customData.get("pCount", out timer2);
        if (timer2 != 0.0f)
            projectileTimer.set(timer2);

        // Picks the starting damage sprite from the current health.
        this.UpdateAnimationDamageState();

        // The nest does not block movement.
        placeable.Solid = false;
    }

    public override void Wake(float sleepLength)
    {
        // Each wake re-arms the single delayed spawn.
        waitSpawner.reset();
        hasWakeSpawned = false;
    }

    public override void OnUpdate()
    {
        if (removed)
            return;

        if (!this.hasWakeSpawned && this.waitSpawner.expired())
        {
            this.SpawnCreature();
            this.hasWakeSpawned = true;
        }

        if (projectileTimer.expired())
        {
            this.SpawnProjectile();
            projectileTimer.reset();
        }

    }

    public override void OnPredefinedEventStageConditional(PredefinedEvent evt)
    {
        // The event stage releases a burst of four spawns, each of which still needs a valid spawn
        // spot.
        for (int i = 0; i < 4; i++)
        {
            this.SpawnCreature();
        }
    }
    public override void OnReceiveDamage(DamageType damageType, int amount, Entity from)
    {
        // This runs on clients too, before the server-only check, so the sprite follows health
        // everywhere.
        this.UpdateAnimationDamageState();

        if (gc.net.IsClient)
            return;

        // Damage spawns at most one creature per spawnTimer interval, which is 2 by default or the
        // data's spawnTimer.
        if (spawnTimer.expired())
        {
            SpawnCreature();
            spawnTimer.reset();
        }
    }

    private void SpawnCreature()
    {
        if (this.creatureData == null)
            return;
        Vector2 middle = placeable.Middle;
        // GetValidSpawn may move middle to a free spot; no creature is made if it returns false.
        if (placeable.world.GetValidSpawn(ref middle, creatureData.size, false))
        {
            EGame.i.getCreatureFactory().Create(this.creatureData, placeable.world, middle.x, middle.y, false);
        }
    }

    private void SpawnProjectile()
    {
        if (projectileGUID != string.Empty && placeable.health > 0) // this doubles as a "is this place isntance dead" check, since the SpawnNest is able to be destroyed
        {
            var proj = EGame.i.getDatabase().getTangible<ProjectileData>(projectileGUID);
            if (proj == null)
                return;

            nProjectileConfiguration config = new nProjectileConfiguration();
            config = new nProjectileConfiguration();
            config.spriteSheet = proj.sprite;
            config.animFrames = proj.animFrames;
            config.damageType = DamageType.Explosive; //* assumed becuase it blows up when it hits.
            config.size = proj.colliderSize;
            config.knockBackStrength = 10;
            config.impactSprite = proj.impactFX;
            config.impactFrameCount = proj.impactFrames;
            config.impactFps = 0.05f;
            config.impactSound = proj.impactSound;
            config.impactSpritePixelSize = proj.baseImpactSize;
            config.inhertOwnerVelocity = proj.inheritOwnerVelocity;

            config.healthDamageAmount = pDamage;// placeable instance damage.

            // Rotates (1, 0) by pDir degrees, e.g. pDir 90 gives direction (0, 1), so with pVel 40
            // the velocity is (0, 40).
            Vector2 direction = (Vector2)(Quaternion.Euler(0, 0, pDir) * ((Vector3)new Vector2(1, 0))).normalized;
            var projectile = nProjectile.CreateProjectile(placeable.GetPosition(), direction * pVel, 1f, null, config, placeable.world);
            projectile.factionID = 2; // friendlies wont get hurt :)
            projectile.placeableCollides = CollisionType.None; // it's a placeable
        }
    }

    void UpdateAnimationDamageState()
    {
        // Maps lost health to three stages: full health gives damage-0, half gives floor(1.5) = 1,
        // and zero gives 3, clamped to damage-2. The animations damage-0 to damage-2 must exist.
        float perc = (float)placeable.health / (float)placeable.maxHealth;
        int result = Mathf.Clamp(Mathf.FloorToInt((1 - perc) * 3f), 0, 2);

        placeable.currentAnimation = placeable.animations["damage-" + result];
    }

    public override void OnRemoved()
    {
        // Stops OnUpdate from spawning anything after removal.
        removed = true;
    }
}
