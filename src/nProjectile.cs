/*
 * Pooled projectile entity. CreateProjectile reuses a queued instance or builds one; Allocate
 * copies in the configuration and resets per-shot fields; DestroyProjectile runs Deallocate and
 * queues the instance again. While allocated, fixedUpdate damages touching entities of other
 * factions, update advances animation, light, sound and lifetime, and collideTerrain damages
 * placeables and tiles. Deallocate applies area damage when configured, plays impact effects and
 * removes the entity from its world. The pooled flag makes the per-frame methods return early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reasons passed to onProjectileEvent subscribers; this class raises update, collideTerrain and
/// deallocate.
/// </summary>
public enum ProjectileEvent
{
    update,
    collideTerrain,
    deallocate,
    Created,
    collide,
}

public class nProjectile : Entity
{
    #region Fields
    /// <summary>
    /// Emitter settings loaded once by Setup and shared by all projectiles.
    /// </summary>
    static ParticleEmitterData hitTileEmitterData;
    static ParticleEmitterData trailEmitterData;
    static ParticleEmitterData hitEmitterData;

    /// <summary>
    /// Released projectiles waiting for reuse: DestroyProjectile enqueues them and CreateProjectile
    /// dequeues them.
    /// </summary>
    static Queue<nProjectile> projectilePool = new Queue<nProjectile>();
    
    // Flyweight pattern: Hangle Terrain to particle effects.
    // It is local to projectile to avoid static issues.
    static TileData[] terrainHash = null;

    /// <summary>
    /// Filled by Allocate through nProjectileConfiguration.CopyTo; fixedUpdate may turn off
    /// inhertOwnerVelocity on it.
    /// </summary>
    nProjectileConfiguration configuration = new nProjectileConfiguration();

    /// <summary>
    /// Point light created by Allocate when both brightness and radius are non-zero; update moves
    /// it, and Deallocate removes it.
    /// </summary>
    DynamicPointLight light;
    EdgeDynamicWorld eWorld;
    public EoSEntity owner; // If this is null the projectile was fired by either an NPC or the terrain.   
    // A drone anchoring to a surface, creates a projectile to establish an anchor point to move towards.

    Animation visibleAnimation;

    public Entity customEntity;
    public float customFloat;
    public int customInt;
    public double customDouble;
    public SoundInstance loopSound;

    public event OnProjectileEvent onProjectileEvent;

    /// <summary>
    /// True before the first Allocate and while queued; Allocate clears it and Deallocate sets it.
    /// </summary>
    bool pooled = true;

    public Vector2 customV2 = Vector2.zero;
    public Timer customTimer = new Timer(0f);
    /// <summary>
    /// Set to the lifeTime passed to Allocate; update releases the projectile once it expires.
    /// </summary>
    public Timer expireLifeTimer = new Timer(1);
    /// <summary>
    /// update makes the projectile visible once this timer has expired.
    /// </summary>
    public Timer visTimer = new Timer(0);
	#endregion

	#region Initialize Terrain Hash / Pool / Constructors
    /// <summary>
    /// Private, so instances come only from CreateProjectile, which prefers pooled ones.
    /// </summary>
    nProjectile()
        : base()
    {
        maxVel = new Vector2(100f, 100f);
        this.entityTypeID = 3;
    }

    /// <summary>
    /// Builds the terrain lookup and loads the shared emitters; CreateProjectile runs it on first
    /// use, while terrainHash is still null.
    /// </summary>
    public static void Setup()
    {
        SetupHash();
        hitTileEmitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("ptHit");
        trailEmitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("ptGrappleTrail");
        hitEmitterData = EGame.i.getDatabase().getTangible<ParticleEmitterData>("ptCreatureBlood");
    }

    /// <summary>
    /// Indexes each TileData by its tileType byte, so every tile type value must be below 76. When
    /// two TileData share a type, the later one in the list wins.
    /// </summary>
    private static void SetupHash()
    {
        terrainHash = new TileData[76];
        List<TileData> allData = EGame.i.getDatabase().getTangibles<TileData>();

        foreach (TileData d in allData)
        {
            terrainHash[(byte)d.tileType] = d;
        }
    }
    /// <summary>
    /// Returns the guid of the TileData recorded for this terrain type, or null when none was
    /// recorded.
    /// </summary>
    private static string GetTerrainDebris(TerrainType type)
    {
        if (terrainHash[(byte)type] == null)
            return null;
        return terrainHash[(byte)type].guid;
    }

    public static nProjectile CreateProjectile(Vector2 position, Vector2 vel, float lifeTime, EoSEntity owner, nProjectileConfiguration configuration, EdgeDynamicWorld world)
    {
        if (terrainHash == null)
        {
            nProjectile.Setup();
        }

        nProjectile proj = null;

        // An empty pool gets a new instance; otherwise the longest-queued projectile is reused.
        if (projectilePool.Count == 0)
        {
            proj = new nProjectile();
        }
        else
        {
            proj = projectilePool.Dequeue();
        }
        proj.Allocate(position, vel, lifeTime, owner, configuration, world);

        return proj;
    }

    /// <summary>
    /// Deallocate runs before the instance is queued, so the next CreateProjectile receives it
    /// pooled and detached from its world.
    /// </summary>
    public static void DestroyProjectile(nProjectile projectile)
    {
        projectile.Deallocate();
        projectilePool.Enqueue(projectile);
    }
    #endregion     

    #region Update

    public override void fixedUpdate()
    {
        if (pooled)
            return;

        // With inhertOwnerVelocity, the projectile is shifted each step by the owner's movement
        // since its last position.
        if (owner != null && configuration.inhertOwnerVelocity)
        {
            Vector2 ownerVelocity = owner.pos - owner.last;
            pos += ownerVelocity;

            // Example: once the owner is more than 30 units away, the squared distance exceeds
            // 900, and the projectile stops following for the rest of this shot.
            if ((owner.pos - pos).sqrMagnitude > 30 * 30)
            {
                // Not following well, UR CUT OFF
                configuration.inhertOwnerVelocity = false;
            }
        }

        bool wasDestroyed = false;

        // The query area is pos widened by nearEntityRange, which Allocate sets to 0. Projectiles,
        // world items, same-faction entities and the owner are passed over, and pawns take health
        // damage. An EoSEntity is hit through DoDamage, and the callback returns false only when
        // destroyOnEntityHit is set or the projectile is already pooled.
        if (!ignoreDamage)
        {
            currentWorld.getEntitiesInAreaStep(pos.x - nearEntityRange/ 2f, pos.y - nearEntityRange / 2f, size.x + nearEntityRange, size.y + nearEntityRange, delegate(Entity entity)
            {
                if (pooled)
                    return false;
                if (entity.entityTypeID == EntityType.Projectile || entity.entityTypeID == EntityType.WorldItem)
                    return true;
   
                if (entity.factionID == factionID || entity == owner)
                {
                    return true;
                }

                if (entity.entityTypeID == EntityType.Pawn)
                {
                    ((Pawn)entity)._receiveDamage(configuration.damageType, configuration.healthDamageAmount, owner);
                    return true;
                }

                EoSEntity hitEntity = entity as EoSEntity;

                if (hitEntity == null)
                    return true;

                DoDamage(hitEntity);
                wasDestroyed = configuration.destroyOnEntityHit;
                return !wasDestroyed;
            });
        }
        // Release happens after the query has finished, not from inside the callback.
        if (wasDestroyed)
            DestroyProjectile(this);

        // Physics runs with a fixed 0.6 by 0.6 size, and the real size is restored afterwards.
        Vector2 oldSize = size;
        size = new Vector2(0.6f, 0.6f);
        base.fixedUpdate();
        size = oldSize;
    }

    public override void update()
    {
        if (pooled)
            return;

        if (onProjectileEvent != null)
        {
            onProjectileEvent(this, ProjectileEvent.update);
        }

        // The frame size is derived once the sheet's image exists, as image size divided by
        // animFrames. Example: a 128 by 32 image with animFrames 4 by 1 gives 32 by 32 frames.
        if (currentAnim != null && currentAnim.sheet.width == 0)
        {
            if (currentAnim.sheet.image != null)
            {
                currentAnim.sheet.width = currentAnim.sheet.image.width / (int)configuration.animFrames.x;
                currentAnim.sheet.height = currentAnim.sheet.image.height / (int)configuration.animFrames.y;
            }
        }

        if (currentAnim != null && currentAnim.sheet.width != 0)
        {
            if (vel != Vector2.zero)
            {
                // The sprite turns to face the direction of travel; at zero velocity it keeps its
                // last angle.
                currentAnim.angle = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
            }
            currentAnim.update();
        }

        if (currentAnim != null)
        {
            // The pivot flips between plus and minus half the size, depending on the horizontal
            // direction of travel.
            if (vel.x < 0.0f)
            {
                currentAnim.pivot = size / 2f;
            }
            else
            {
                currentAnim.pivot = -(size / 2f);
            }
        }

        if (light != null)
        {
            light.Position = pos;
        }

        // Reaching the end of its lifetime returns the projectile to the pool, which also applies
        // any configured area effect.
        if (expireLifeTimer.expired())
        {
            DestroyProjectile(this);
        }

        if (!visible && visTimer.expired())
        {
            visible = true;
        }
        if (loopSound != null)
        {
            loopSound.Position = pos;
        }
        base.update();
    }
    #endregion

    #region Damage
    /// <summary>
    /// Credit goes to the owner, or to the projectile itself when there is no owner. Heal, health
    /// damage and energy drain each apply only when non-zero, so one configuration can heal and
    /// hurt at once. Creatures also get gib particles when their data names a gib sheet, plus
    /// knockback along the flight direction scaled by knockBackStrength.
    /// </summary>
    void DoDamage(EoSEntity hitEntity)
    {
        Entity tempOwner = owner;

        if (tempOwner == null)
            tempOwner = this;
        if (configuration.healAmount != 0)
            hitEntity.receiveHeal(configuration.healAmount, tempOwner);

        if (configuration.healthDamageAmount != 0)
            hitEntity.receiveDamage(configuration.damageType, configuration.healthDamageAmount, tempOwner, DamageInfo.None, owner == EGame.i.getLocalPlayer());

        if (configuration.energyDamageAmount != 0)
            hitEntity.drainEnergy(configuration.energyDamageAmount, tempOwner);

        if (hitEntity.entityTypeID == EntityType.Creature && hitEmitterData != null)
        {
            Creature creature = hitEntity as Creature;
            if (((CreatureData)creature.data).gibSheet != string.Empty)
                currentWorld.overParticleManager.SpawnParticals(3, 1.0f, ((CreatureData)creature.data).gibSheet, this.pos, new Vector2(3, 2), hitEmitterData);

            if (configuration.knockBackStrength > 0)
                creature.Knockback(0.2f, vel.normalized * configuration.knockBackStrength);
        }
    }



    /// <summary>
    /// Works like DoDamage but uses the configuration's area amounts, and spawns creature gibs
    /// without checking the gib sheet.
    /// </summary>
    void DoAreaDamage(EoSEntity hitEntity)
    {
        Entity tempOwner = owner;

        if (tempOwner == null)
            tempOwner = this;
        if (configuration.areaHealAmount != 0)
            hitEntity.receiveHeal(configuration.areaHealAmount, tempOwner);

        if (configuration.areaHealthDamage != 0)
            hitEntity.receiveDamage(configuration.damageType, configuration.areaHealthDamage, tempOwner, DamageInfo.None, owner == EGame.i.getLocalPlayer());

        if (configuration.areaEnergyDamage != 0)
            hitEntity.drainEnergy(configuration.areaEnergyDamage, tempOwner);

        if (hitEntity.entityTypeID == EntityType.Creature)
        {
            Creature creature = hitEntity as Creature;
            currentWorld.overParticleManager.SpawnParticals(3,1.0f, ((CreatureData)creature.data).gibSheet, this.pos, new Vector2(3, 2), hitEmitterData);
            
            if (configuration.knockBackStrength > 0)
                creature.Knockback(0.2f, vel.normalized * configuration.knockBackStrength);
        }
    }
    #endregion

    #region Collide

    /// <summary>
    /// Order of steps: raise the event; unless on a client, create any configured deployable 2.75
    /// units above the hit point; damage a hit placeable of another faction; spawn debris and
    /// damage the tile; then release the projectile if destoryOnTerrainCollide is set.
    /// </summary>
    public override void collideTerrain(TraceResult trace)
    {
        if (pooled)
            return;

        if (onProjectileEvent != null)
        {
            onProjectileEvent(this, ProjectileEvent.collideTerrain);
        }

        Entity tempOwner = owner;


        if (tempOwner == null)
            tempOwner = this;

        if (configuration.deployOnHit != null)
        {
            DeployableData deployData = EGame.i.getDatabase().getTangible<DeployableData>(configuration.deployOnHit);

            if (deployData != null && !gc.net.IsClient)
            {
                // Create the deployable script at the current world, at pos.
                EGame.i.getDeployableFactory().Create(deployData, currentWorld, pos.x, pos.y - 2.75f);
            }
        }

        // Placeable collide
        if (trace.placeableHit)
        {
            Placeable placeable = eWorld.placeableLayer.GetPlaceable(trace.tile);
            if (placeable != null && factionID != placeable.GetFactionID())
            {
                placeable.receiveDamage(configuration.damageType, configuration.healthDamageAmount, tempOwner, true);
            }
        }

        TerrainType currTerrain = eWorld.GetForeground(trace.tile.x, trace.tile.y);
        if (TileRules.IsVisible(currTerrain))
        {
            if (GetTerrainDebris(currTerrain) != null)
            {
                TileData data = EGame.i.getDatabase().getTangible<TileData>(GetTerrainDebris(currTerrain));
                currentWorld.overParticleManager.SpawnParticals(2, 1.0f, data.tileParticle, this.pos, new Vector2(2, 2), hitTileEmitterData);
            }
            // Tile damage comes from the local player's own shots, or, on a non-client, from shots
            // owned by non-player entities; projectiles without an owner never damage tiles.
            if (owner == EGame.i.getLocalPlayer() || (owner!=null && owner.entityTypeID != EntityType.Player && !gc.net.IsClient))
            {
                if (configuration.tileDamage > 0 && TileRules.IsEditable(currTerrain))
                    eWorld.DoDamageTile(true, TileDamageType.Blast, configuration.tileLoot, configuration.tileDamage, trace.tile.x, trace.tile.y, true, true);
            }
        }

        if (configuration.destoryOnTerrainCollide)
        {
            DestroyProjectile(this);
        }
    }
    #endregion

    #region DoAreaEffect
    /// <summary>
    /// A square of side twice areaRange around the projectile's center is queried, then entities
    /// more than areaRange from pos are dropped. Example: areaRange 4 queries an 8 by 8 square and
    /// keeps only entities within 4 units. An entity is also skipped when the raycast from the
    /// projectile's center toward it reports a collision.
    /// </summary>
    public void DoAreaEffect()
    {
        if (configuration.showAreaBlast)
            BlastIndicator.SetIndicator((int)configuration.areaRange, pos.x, pos.y, eWorld, 0, -1);
        

        Vector2 projCenter = this.pos + this.size / 2f;
        currentWorld.getEntitiesInAreaStep(projCenter.x - configuration.areaRange, projCenter.y - configuration.areaRange, configuration.areaRange * 2, configuration.areaRange * 2, delegate(Entity entity)
        {
            if (pooled)
                return false;
            if (entity.entityTypeID == EntityType.Projectile || entity.entityTypeID == EntityType.WorldItem)
                return true;

            if (entity.factionID == factionID || entity == owner)
            {
                return true;
            }

            if ((entity.pos - this.pos).sqrMagnitude > configuration.areaRange * configuration.areaRange )
            {

                return true;
            }
            // contPoint is the vector from the projectile's center to the entity's center, passed
            // with that center to the raycast below.
            Vector2 contPoint = entity.pos + (entity.size/2f) - projCenter;
            float contTime;
            Point tileP;

            if (eWorld.collisionMap.raycastCollision(projCenter.x, projCenter.y, contPoint.x, contPoint.y, out contTime, out tileP, CollisionType.None))
            {
                return true;          
            }

            // Pawns take the direct healthDamageAmount here, not the area amounts.
            if (entity.entityTypeID == EntityType.Pawn)
            {
                ((Pawn)entity)._receiveDamage(configuration.damageType, configuration.healthDamageAmount, owner);
                return true;
            }

            EoSEntity hitEntity = entity as EoSEntity;

            if (hitEntity == null)
                return true;

            DoAreaDamage(hitEntity);

            return true;
        });
    }
    #endregion

    #region Draw
    public override void draw()
    {
        if (pooled)
            return;

        currentAnim.draw(pos.x, pos.y, color);
    }
    #endregion

    #region Kill / Init / Free
    /// <summary>
    /// Projectiles are meant to be released through DestroyProjectile; kill logs an error before
    /// calling the base.
    /// </summary>
    public override void kill()
    {
        Debug.LogError("DON'T CALL THIS , SPECIAL POOLER");
        base.kill();
    }

    /// <summary>
    /// Refuses an instance that is not pooled. Resets the custom fields and physics flags, takes
    /// the owner's faction (or 0 without an owner), and builds a fresh Animation from objects/ plus
    /// spriteSheet, covering animFrames.x times animFrames.y frames. pooled is cleared just before
    /// the entity is added to the world.
    /// </summary>
    void Allocate(Vector2 position, Vector2 vel, float lifeTime, EoSEntity owner, nProjectileConfiguration configuration, EdgeDynamicWorld world)
    {
        if (!pooled)
        {
            UnityEngine.Debug.LogError("Already allocated!");
            return;
        }

        nProjectileConfiguration.CopyTo(ref configuration, ref this.configuration);

        pos = position;
        this.vel = vel;
        customV2 = Vector2.zero;
        customEntity = null;
        customFloat = 0;
        customInt = 0;
        customDouble = 0;
        customTimer.set(0);

        continuousCollision = true;

        ignoreTerrain = false;
        ignoreDamage = false;
        ignorePlatforms = configuration.ignorePlatforms;
        gravityFactor = 0f;
        minBouceVelocity = 0f;
        bounciness = 0f;

        if (owner != null)
        {
            factionID = owner.factionID;
        }
        else
        {
            factionID = 0;
        }

        nearEntityRange = 0f;

        placeableCollides = CollisionType.B;

        expireLifeTimer.set(lifeTime);

        eWorld = world;

        this.owner = owner;

        if (eWorld != null && configuration.lightBrightness != 0 && configuration.lightRadius != 0)
        {
            light = world.nLighting.CreatePointLight(position, configuration.lightRadius, configuration.lightBrightness);
        }

        int frameSeries = (int)(configuration.animFrames.x * configuration.animFrames.y);

        currentAnim = new Animation(new AnimationSheet("objects/" + configuration.spriteSheet, 0, 0), configuration.fps, Animation.ToFrom(0, frameSeries), false);

        pooled = false;

        world.addEntity(this);
    }

    /// <summary>
    /// Raises the deallocate event and applies the area effect when areaRange is positive. It then
    /// drops all subscribers, so the next user of this pooled instance starts with none. The impact
    /// sound plays only when the projectile's world is the current world, and the impact sprite is
    /// shifted by the entity's offset.
    /// </summary>
    void Deallocate()
    {
        if (onProjectileEvent != null)
        {
            onProjectileEvent(this, ProjectileEvent.deallocate);
        }

        if (configuration.areaRange > 0)
            this.DoAreaEffect();

        if (pooled)
        {
            UnityEngine.Debug.LogError("Already pooled!");
            return;
        }

        onProjectileEvent = null;

        if (eWorld != null)
        {
            if (light != null)
            {
                eWorld.nLighting.RemoveLightSource(light);
            }

            SoundData impactSnd = EGame.i.getDatabase().getTangible<SoundData>(configuration.impactSound);

            // No use in playing sound in from another world!
            if (impactSnd != null && (EGame.i.currentWorld == currentWorld))
                gc.system.sound.Play(impactSnd, pos);


            if (configuration.impactSprite != null)
            {
                AnimationEffect impactEffect = new AnimationEffect(pos.x, pos.y, "objects/" + configuration.impactSprite,
                             (int)configuration.impactSpritePixelSize.x, (int)configuration.impactSpritePixelSize.y, 0.05f, Animation.ToFrom(0, configuration.impactFrameCount), false);
                impactEffect.pos -= offset;
                eWorld.spriteEffects.addEffect(EffectDepth.Foreground, impactEffect);
            }
        }

        // The position returns to the origin and any looping sound stops before the instance is
        // marked pooled and removed from its world.
        pos = new Vector2(0, 0);

        if (loopSound != null)
        {
            loopSound.Stop();
            loopSound = null;
        }

        pooled = true;
        currentWorld.forceRemoveEntity(this);
    }
    #endregion
}
