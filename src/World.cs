/*
 * Holds a level's entities in a list and a name dictionary, and fills them from WorldSettings
 * either at once or through a "LoadWorld" message posted to the main thread. Each fixedUpdate runs
 * entity physics and then rebuilds a spatial hash of 64-unit cells while testing collision pairs.
 * The point, ray, range, cone and area queries read that hash, so they see positions as of the
 * last fixedUpdate. Each update runs entity logic, refreshes near-entity lists, applies the queued
 * adds and removals, and then advances the particle managers. Drawing puts entities between the
 * under and over particle layers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Called when loading ends; onLoad only ever passes true for success.
/// </summary>
public delegate void OnWorldLoaded(World world,bool success);
public class World
{
    public string name;
    public ushort worldID;
    /// <summary>
    /// Set only by the two-argument loadLevel and invoked at the end of onLoad; it stays null if
    /// the one-argument overload was used.
    /// </summary>
    protected OnWorldLoaded worldLoaded;

    /// <summary>
    /// The under manager is drawn before entities and the over manager after them, which gives the
    /// layering order in draw.
    /// </summary>
    public EParticleManager underParticleManager;
    public EParticleManager overParticleManager;
    public SpriteEffectManager spriteEffects;

    public int width, height;
    public float gravity = 30f;
    
    public List<Entity> entities = new List<Entity>();
    /// <summary>
    /// Maps an entity name to its entity; a later entity with the same name overwrites the earlier
    /// entry.
    /// </summary>
    public Dictionary<string, Entity> namedEntities = new Dictionary<string, Entity>();

    public CollisionMap collisionMap = new NoCollisionMap();

    /// <summary>
    /// Maps a HashKey(cellX, cellY) to the entities whose bounds overlapped that cell. It is
    /// cleared and refilled only in checkEntities, so entities that skip collision checks are never
    /// in it and are invisible to every query below.
    /// </summary>
    Dictionary<long, List<Entity>> hash = new Dictionary<long, List<Entity>>();
    /// <summary>
    /// Width and height of one spatial hash cell, in world units.
    /// </summary>
    private int cellSize = 64;
    public bool active = true;
    public World()
    {
        spriteEffects = new SpriteEffectManager();
        // Both particle managers are given this world as their owner.
        underParticleManager = new EParticleManager(this, 5000);
        overParticleManager = new EParticleManager(this, 5000);
    }

    public virtual void loadLevel(WorldSettings settings, OnWorldLoaded worldLoaded)
    {
        // Stored before loading starts so that onLoad, even when it runs later on the main thread,
        // can report back.
        this.worldLoaded = worldLoaded;
        this.loadLevel(settings);
    }

    public virtual void loadLevel(WorldSettings settings)
    {
        // The threaded path posts onLoad as the callback of a main-thread message. The unthreaded
        // path calls onLoad at once with a message that carries only the settings.
        if (!settings.unthreaded)
            ThreadEvents.AddThreadMessage(Threads.Main, new ThreadMessage { eventType = "LoadWorld", target = settings, callback = this.onLoad});
        else
            this.onLoad(new ThreadMessage { target = settings });
    }

    /// <summary>
    /// Scans the whole list under its lock and returns a new list, which is empty when no entity
    /// has that type ID.
    /// </summary>
    public List<Entity> GetAllEntityByID(ushort entityTypeID)
    {
        List<Entity> entityList = new List<Entity>();
        lock (entities)
        {
            foreach (Entity entity in entities)
            {
                if (entity.entityTypeID == entityTypeID)
                    entityList.Add(entity);
            }
        }

        return entityList;
    }

    public virtual void onRemoved()
    {
    }
    /// <summary>
    /// Rebuilds the level from settings. It replaces the entity containers, spawns every listed
    /// entity, resets the collision map, calls ready on each entity and then fires the load
    /// callback.
    /// </summary>
    public virtual void onLoad(ThreadMessage msg)
    {
        WorldSettings settings = (WorldSettings)msg.target;
        if (settings.name != null)
            name = settings.name;

        gravity = settings.gravity;
        // Old entities are dropped by swapping in new containers, so onRemovedEntity is not called
        // for them.
        entities = new List<Entity>();
        namedEntities = new Dictionary<string, Entity>();

        width = settings.width;
        height = settings.height;

        if (settings.entities != null)
        {
            for (int i = 0; i < settings.entities.Length; i++)
            {
                EntityData entityData = settings.entities[i];
                // spawnEntity returns null when the factory fails, and such an entry is simply
                // skipped.
                spawnEntity((int)entityData.type, entityData.x, entityData.y, entityData.settings);
            }
            sortEntities();
        }

        // init collision types
        collisionMap = new NoCollisionMap();

        // ready up entities
        if (entities != null)
        {
            // ready runs only after every listed entity has been added, so an entity can find any
            // other level entity by name inside ready.
            for (int i = 0; i < entities.Count; i++)
            {
                this.entities[i].ready();
            }
        }
        if (worldLoaded != null)
            worldLoaded(this, true);
        
    }

    /// <summary>
    /// Returns null for an unknown name. The name must not be null, because Dictionary.ContainsKey
    /// throws on a null key.
    /// </summary>
    public Entity getEntityByName(string name)
    {
        if (namedEntities.ContainsKey(name))
            return namedEntities[name];
        return null;
    }
    public virtual Entity spawnEntity(int type, float x, float y, EntitySettings settings)
    {
        Entity entity = null;
        // The factory reports failure by returning false, and the method then returns null without
        // adding anything. On success the type ID is stamped onto the entity before it is added.
        if (!gc.game.entityFactory.Create(type, out entity, this, x, y, settings)) { return null; }
        entity.entityTypeID = type;
        return addEntity(entity);
    }
    public Entity spawnEntity(int type)
    {
        Entity entity = null;
        if (!gc.game.entityFactory.Create(type, out entity,this)) { return null; }
        entity.entityTypeID = type;
        return addEntity(entity);
    }
    /// <summary>
    /// Adds the entity at once, even mid-frame. Because the update loops index up to
    /// entities.Count, an entity added during updateEntities is updated in that same pass;
    /// deferredAdd avoids this.
    /// </summary>
    public Entity addEntity(Entity entity)
    {
        lock (entities)
        {
            // onWorldChange runs before currentWorld is reassigned, so inside it the entity's
            // currentWorld still points at its previous world.
            entity.onWorldChange(this);
            entity.currentWorld = this;
            OnAddedEntity(entity);
            entities.Add(entity);
            if (entity.name != null)
                namedEntities[entity.name] = entity;
            return entity;
        }
    }
    
    /// <summary>
    /// Queued entities join the world near the end of the next update, after all entity updates
    /// have run.
    /// </summary>
    public void deferredAdd(Entity entity) { this._deferredAdd.Add(entity); }
    public void sortEntities()
    {
    }
    /// <summary>
    /// Removes the entity right away without checking that it belongs here and without setting
    /// _killed.
    /// </summary>
    public virtual void forceRemoveEntity(Entity entity)
    {
        lock (entities)
        {
            if (entity.name != null && namedEntities.ContainsKey(entity.name))
                namedEntities.Remove(entity.name);
            onRemovedEntity(entity);
            entities.Remove(entity);
        }
    }
    /// <summary>
    /// Only acts on entities owned by this world. The name is freed at once, but the entity is not
    /// marked killed, so it keeps updating and colliding until update drains _deferredKill.
    /// </summary>
    public void deferredRemove(Entity entity)
    {
        if (entity.currentWorld != this)
            return;
        if (entity.name != null && namedEntities.ContainsKey(entity.name))
            namedEntities.Remove(entity.name);
        this._deferredKill.Add(entity);
    }
    /// <summary>
    /// Marks the entity killed and clears its collision settings, so checkEntities leaves it out of
    /// the hash and every loop and query skips it. It leaves the entity list in the next update.
    /// </summary>
    public virtual void removeEntity(Entity entity)
    {
        if (entity.currentWorld != this)
            return;
        if (entity.name != null && namedEntities.ContainsKey(entity.name))
            namedEntities.Remove(entity.name);
        entity._killed = true;
        entity.mask = CollisionType.None;
        entity.checkAgaints = CollisionType.None;
        entity.collides = Collides.Never;
        this._deferredKill.Add(entity);
    }
    public virtual void onRemovedEntity(Entity entity)
    {
    }
    public virtual void OnAddedEntity(Entity entity)
    {
    }
    public virtual void fixedUpdate()
    {
        // Entities move first, so the hash and the collision pairs reflect their new positions.
        fixedUpdateEntities();
        checkEntities();
    }
    public virtual void update()
    {
        if (spriteEffects != null)
            spriteEffects.update();
        // Near-entity lists are filled from the hash built in the last fixedUpdate.
        updateEntities();
        updateNearEntities();
        lock (entities)
        {
            // Repeats the steps of addEntity for each queued entity, in the same order.
            for (int i = 0; i < this._deferredAdd.Count; i++)
            {
                this._deferredAdd[i].onWorldChange(this);
                this._deferredAdd[i].currentWorld = this;
                this.OnAddedEntity(_deferredAdd[i]);
                this.entities.Add(this._deferredAdd[i]);
                if (this._deferredAdd[i].name != null)
                    this.namedEntities[this._deferredAdd[i].name] = this._deferredAdd[i];
            }
            // Removals run after additions, so an entity queued for both in one frame ends up
            // removed.
            for (int i = 0; i < this._deferredKill.Count; i++)
            {
                this.onRemovedEntity(_deferredKill[i]);
                this.entities.Remove(this._deferredKill[i]);
            }
        }
        this._deferredAdd.Clear();
        this._deferredKill.Clear();
        if (underParticleManager != null)
            underParticleManager.Update();
        if (overParticleManager != null)
            overParticleManager.Update();
    }

    private void fixedUpdateEntities()
    {
        Entity entity;
        for (int i = 0; i < this.entities.Count; i++)
        {
            entity = this.entities[i];
            // Killed entities stay in the list until update applies the removal, so every loop has
            // to skip them.
            if (entity._killed) { continue; }
            entity.fixedUpdate();
        }
    }

    private void updateEntities()
    {
        Entity entity;
        for (int i = 0; i < this.entities.Count; i++)
        {
            entity = this.entities[i];
            if (entity._killed) { continue; }
            entity.update();
        }

        // Called once per update, after all entity updates.
        WorldItem.ItemCombineCheck();
    }

    /// <summary>
    /// Rebuilds the spatial hash from scratch. Each entity is inserted into the cells it overlaps
    /// and checked against the entities already in those cells, so a pair is found when the second
    /// of the two is inserted.
    /// </summary>
    private void checkEntities()
    {
        hash.Clear();
        
        for (int i = 0; i < this.entities.Count; i++)
        {
            Entity entity = this.entities[i];
            // Entities with no mask, no check types and Collides.Never are left out of the hash
            // entirely, not just out of pair checks.
            if (entity.mask == CollisionType.None && entity.checkAgaints == CollisionType.None && entity.collides == Collides.Never)
                continue;
            // A zero lastCheck is treated as unset; lastCheck is written here and not read
            // anywhere else in this class.
            if (entity.lastCheck == Vector2.zero)
                entity.lastCheck = entity.pos;
            // Gives one sample per half unit of the larger velocity axis. For vel (3, -1): max 3 /
            // 0.5 = 6 steps, each (0.5, -0.1667), and the last sample lands on pos + vel.
            int steps = Mathf.CeilToInt((Mathf.Max(Mathf.Abs(entity.vel.x), Mathf.Abs(entity.vel.y)) / 0.5f));

            // Slow or non-continuous entities get a single check at their current position.
            if (!entity.continuousCollision || steps <= 1)
            {
                this._checked.Clear();
                this._stepCheckEntity(this._checked, entity, entity.pos.x, entity.pos.y);
            }
            else
            {
                float stepX = (entity.vel.x / (float)steps);
                float stepY = (entity.vel.y / (float)steps);

                float cx = entity.pos.x;
                float cy = entity.pos.y;

                if (stepX != 0 || stepY != 0)
                {
                    if (steps != 0)
                        this._checked.Clear();
                }

                // The swept samples start one step ahead of pos, and the entity is inserted into
                // the cells at every sample along the path.
                for (int j = 0; j < steps; j++)
                {
                    if (stepX == 0 && stepY == 0)
                        continue;
                    cx += stepX;
                    cy += stepY;

                    this._stepCheckEntity(this._checked, entity, cx, cy);

                }
            }
            entity.lastCheck = entity.pos;
        }
    }

    HashSet<int> _checked = new HashSet<int>();
    List<Entity> _deferredKill = new List<Entity>();
    List<Entity> _deferredAdd = new List<Entity>();
    /// <summary>
    /// Covers cells from floor(px/64) through floor((px+size)/64). For px=60 and size.x=10,
    /// cell_x1=0 and cell_x2=floor(70/64)+1=2, so cells 0 and 1 are visited.
    /// </summary>
    private void _stepCheckEntity(HashSet<int> _checked, Entity entity, float px, float py)
    {
        int cell_x1 = (int)Mathf.FloorToInt(px / cellSize);
        int cell_y1 = (int)Mathf.FloorToInt(py / cellSize);
        int cell_x2 = (int)Mathf.FloorToInt((px + (entity.size.x )) / cellSize) + 1;
        int cell_y2 = (int)Mathf.FloorToInt((py + (entity.size.y)) / cellSize) + 1;
        for (int cell_x = cell_x1; cell_x < cell_x2; cell_x++)
        {
            for (int cell_y = cell_y1; cell_y < cell_y2; cell_y++)
            {
                long key = HashKey(cell_x, cell_y);
                // The first entity in a cell has nothing to pair with, so it only creates the
                // list.
                if (!hash.ContainsKey(key))
                {
                    // add a new list for us
                    List<Entity> entities = new List<Entity>();
                    hash.Add(key, entities);
                    lock (entities) { entities.Add(entity); }
                    continue;
                }

                List<Entity> cellEntities = hash[key];
                lock (cellEntities)
                {
                    for (int i = 0; i < cellEntities.Count; i++)
                    {
                        // if they touch and we did not process them already
                        if (cellEntities[i] != entity && entity.touches(cellEntities[i]) && !_checked.Contains(cellEntities[i].id))
                        {
                            // The id is recorded before checkPair so that an entity reached again
                            // through another cell or sweep step is not paired twice with this
                            // one.
                            _checked.Add(cellEntities[i].id);
                            Entity.checkPair(entity, cellEntities[i]);
                        }
                    }
                    // Across sweep steps the same entity can be appended to a cell more than once;
                    // the identity test above stops it from pairing with itself.
                    cellEntities.Add(entity);
                }
            }
        }
    }

    private void updateNearEntities()
    {
        for (int i = 0; i < this.entities.Count; i++)
        {
            Entity entity = this.entities[i];
            if (entity._killed) { continue; }
            // A range of zero turns the near-entity query off for that entity.
            if (entity.nearEntityRange == 0)
                continue;
            this.getEntitiesInRange(entity.pos, entity.nearEntityRange, entity, ref entity.nearEntities);
        }
    }

    /// <summary>
    /// Samples the segment from (x, y) along (vx, vy) in unit steps and collects the entities that
    /// contain a sample point. For vx=10, vy=3 there are 10 steps of (1, 0.3). A zero vector gives
    /// 0 steps, so the loop never runs and 0 is returned. list needs at least one slot.
    /// </summary>
    public int raycastEntities(float x, float y, float vx, float vy, Entity exclude, ref Entity[] list)
    {
        int index = 0;
        list[0] = null;
        int steps = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(vx), Mathf.Abs(vy)));
        float stepX = (vx / (float)steps);
        float stepY = (vy / (float)steps);

        float cx = x;
        float cy = y;

        Vector2 buf = new Vector2(stepX, stepY);
        float magnitude = buf.magnitude;
        for (int i = 0; i < steps; i++)
        {
            cx += stepX;
            cy += stepY;

            int x1 = Mathf.FloorToInt((float)cx);
            int y1 = Mathf.FloorToInt((float)cy);

            // Uses integer division to pick the single cell under each sample.
            long pos = HashKey(x1 / cellSize, y1 / cellSize);
            if (!hash.ContainsKey(pos)) { continue; }

            List<Entity> entities = hash[pos];
            lock (entities)
            {
                foreach (Entity entity in entities)
                {
                    if (entity == exclude) { continue; }
                    if (entity._killed) { continue; }
                    // Array.IndexOf over the filled prefix keeps an entity hit by several samples
                    // from being listed twice.
                    if (entity.inside(new Vector2(cx, cy), false) && Array.IndexOf(list, entity, 0, index) < 0)
                    {
                        list[index++] = entity;
                        // When the array fills, the method returns with no null terminator, so
                        // callers should rely on the returned count.
                        if (index == list.Length)
                        {
                            return index;
                        }
                    }
                }
            }

        }
        // The null after the last result marks the end only when there is room for it.
        if (index < list.Length)
            list[index] = null;
        return index;
    }

    /// <summary>
    /// Looks only in the one cell containing the point; an entity whose bounds reach into that
    /// point but were never inserted there is missed.
    /// </summary>
    public int getEntitiesAtPoint(Vector2 point, Entity exclude,ref Entity[] list,bool roundToTileSpace=false)
    {
        int index = 0;
        list[0] = null;
        long pos = HashKey((int)(point.x / cellSize), (int)(point.y / cellSize));
        if (hash.ContainsKey(pos))
        {
            List<Entity> entities = hash[pos];

            lock (entities)
            {
                foreach (Entity entity in entities)
                {
                    if (entity == exclude) { continue; }
                    if (entity._killed) { continue; }
                    if (entity.inside(point,roundToTileSpace))
                    {
                        list[index++] = entity;
                        if (index == list.Length)
                        {
                            return index;
                        }
                    }
                }
            }
        }
        if (index < list.Length)
            list[index] = null;
        return index;
    }

    /// <summary>
    /// Calls stepEntity for each live entity whose pos/size rectangle intersects (cx, cy, width,
    /// height). A false return stops the search. The cell range is widened by the rounded-up size
    /// in both directions plus one cell of margin.
    /// </summary>
    public void getEntitiesInAreaStep(float cx,float cy,float width,float height, OnStepEntity stepEntity)
    {
        int cell_x1 = (int)(Mathf.FloorToInt((cx - (Mathf.CeilToInt(width))) / cellSize)) - 1;
        int cell_y1 = (int)(Mathf.FloorToInt((cy - (Mathf.CeilToInt(height))) / cellSize)) - 1;
        int cell_x2 = (int)Mathf.FloorToInt((cx + (Mathf.CeilToInt(width))) / cellSize) + 1;
        int cell_y2 = (int)Mathf.FloorToInt((cy + (Mathf.CeilToInt(height))) / cellSize) + 1;

        // _checked is shared with checkEntities and getEntitiesInRange, so a stepEntity callback
        // must not call those methods while this one is running.
        this._checked.Clear();
        for (int cell_y = cell_y1; cell_y < cell_y2; cell_y++)
        {
            for (int cell_x = cell_x1; cell_x < cell_x2; cell_x++)
            {
                long key = HashKey(cell_x, cell_y);
                if (!hash.ContainsKey(key)) { continue; }
                List<Entity> cellEntities = hash[key];
                lock (cellEntities)
                {
                    foreach (Entity entity in cellEntities)
                    {
                        if (entity._killed) { continue; }
                        if (RectExtensions.Intersect(new Rect(cx, cy, width, height), new Rect(entity.pos.x, entity.pos.y, entity.size.x, entity.size.y)))
                        {
                            // The dedupe test comes after the intersection test, so an entity
                            // overlapping several cells is reported once.
                            if (this._checked.Contains(entity.id)) { continue; }
                            if (!stepEntity(entity)) { return; }
                            this._checked.Add(entity.id);

                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// For position.x=200 and range 100, the scan covers cells x from floor(100/64)-1=0 up to
    /// floor(300/64)+1=5, exclusive. An entity qualifies when the squared distance from its centre
    /// is below range² + size². For range 100 and a 30x10 entity that limit is 10000+900, about
    /// 104.4 units.
    /// </summary>
    public int getEntitiesInRange(Vector2 position, float range, Entity exclude, ref Entity[] list)
    {
        int index = 0;
        int cell_x1 = (int)(Mathf.FloorToInt((position.x - (Mathf.CeilToInt(range))) / cellSize)) - 1;
        int cell_y1 = (int)(Mathf.FloorToInt((position.y - (Mathf.CeilToInt(range))) / cellSize)) - 1;
        int cell_x2 = (int)Mathf.FloorToInt((position.x + (Mathf.CeilToInt(range))) / cellSize) + 1;
        int cell_y2 = (int)Mathf.FloorToInt((position.y + (Mathf.CeilToInt(range))) / cellSize) + 1;
        list[0] = null;

        this._checked.Clear();
        for (int cell_x = cell_x1; cell_x < cell_x2; cell_x++)
        {
            for (int cell_y = cell_y1; cell_y < cell_y2; cell_y++)
            {
                long key = HashKey(cell_x, cell_y);
                if (!hash.ContainsKey(key)) { continue; }
                List<Entity> cellEntities = hash[key];
                lock (cellEntities)
                {
                    foreach (Entity entity in cellEntities)
                    {
                        if (entity == exclude) { continue; }
                        if (entity._killed) { continue; }
                        float size = Mathf.CeilToInt(Mathf.Max(entity.size.x, entity.size.y));
                        if (!this._checked.Contains(entity.id))
                        {
                            float sqrDist = (entity.pos + (entity.size * 0.5f) - position).sqrMagnitude;
                            if (sqrDist < range*range + size*size) {
                                this._checked.Add(entity.id);
                                list[index++] = entity;
                                if (index == list.Length)
                                {
                                    return index;
                                }
                            }
                        }
                    }
                }
            }
        }
        if (index < list.Length)
            list[index] = null;
        return index;
    }
    /// <summary>
    /// Scans every slot, null ones included, and returns true on the first reference match.
    /// </summary>
    private bool CheckContains(Entity[] entities, Entity entity)
    {
        for(int i = 0; i < entities.Length;i++)
        {
            if (entities[i] == entity)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Collects entities inside a sector that points from position toward target, with a total
    /// angle of coneWidth degrees and radius range. It uses its own coneChecked set, so it leaves
    /// _checked alone.
    /// </summary>
    public int getEntitiesInCone(Vector2 position, Vector2 target, float coneWidth, float range, Entity exclude, ref Entity[] list, bool showDebug = false)
    {
        int index = 0;
        float buOff = 0;

        float angle = Mathf.Atan2(target.y - (position.y), target.x - (position.x)) * Mathf.Rad2Deg;
        float angleStart = angle - coneWidth / 2;
        float angleEnd = angle + coneWidth / 2;
        
        float ang = 0;
        
        int cell_x1 = (int)(Mathf.FloorToInt((position.x - (range)) / cellSize)) - 1;
        int cell_y1 = (int)(Mathf.FloorToInt((position.y - (range)) / cellSize)) - 1;
        int cell_x2 = (int)Mathf.FloorToInt((position.x + (range)) / cellSize) + 1;
        int cell_y2 = (int)Mathf.FloorToInt((position.y + (range)) / cellSize) + 1;

        if (showDebug)
        {
            Vector3 bu = new Vector3(position.x, position.y,0); 
            Vector3 bu2 = new Vector3(position.x + (Mathf.Cos(angle * Mathf.Deg2Rad) * range), position.y + (Mathf.Sin(angle * Mathf.Deg2Rad) * range), 0);
            Debug.DrawLine(bu, bu2, XKCDColors.Pink,2);
            bu2 = new Vector3(position.x + (Mathf.Cos(angleStart * Mathf.Deg2Rad) * range), position.y + (Mathf.Sin(angleStart * Mathf.Deg2Rad) * range), 0);
            Debug.DrawLine(bu, bu2, XKCDColors.Pink, 2);
            bu2 = new Vector3(position.x + (Mathf.Cos(angleEnd * Mathf.Deg2Rad) * range), position.y + (Mathf.Sin(angleEnd * Mathf.Deg2Rad) * range), 0);
            Debug.DrawLine(bu, bu2, XKCDColors.Pink, 2);
        }
        // Shifts the whole cone so that it starts at 0 degrees. For angle -90 and width 60, the
        // bounds go from -120..-60 to 0..60 with buOff 120.
        if (angleStart < 0)
        {
            buOff = angleStart * -1f;
            angleStart = 0;
            angleEnd += buOff;
        }

        HashSet<int> coneChecked = new HashSet<int>();
        ang = 0;
        list[0] = null;
        for (int cell_x = cell_x1; cell_x < cell_x2; cell_x++)
        {
            for (int cell_y = cell_y1; cell_y < cell_y2; cell_y++)
            {
                long key = HashKey(cell_x, cell_y);
                if (!hash.ContainsKey(key)) { continue; }
                List<Entity> cellEntities = hash[key];
                lock (cellEntities)
                {
                    foreach (Entity entity in cellEntities)
                    {
                        if (entity == exclude) { continue; }
                        if (entity._killed) { continue; }
                        // Wraps the entity's bearing into [angleStart, angleStart+360) after
                        // adding buOff. For a cone of 60..120 from (0,0), an entity at (1,1) has
                        // bearing 45, which maps to 405 and falls outside. An entity at (0.2,1)
                        // has bearing about 78.7 and falls inside.
                        ang = Mathf.Repeat(Mathf.Atan2(entity.pos.y - (position.y), entity.pos.x - (position.x)) * Mathf.Rad2Deg + buOff - angleStart, 360f) + angleStart;

                        if (!coneChecked.Contains(entity.id))
                        {
                            if (ang > angleStart && ang < angleEnd)
                            {
                                if ((entity.pos - position).sqrMagnitude <= range * range)
                                {
                                    coneChecked.Add(entity.id);
                                    list[index++] = entity;
                                    if (index == list.Length)
                                    {
                                        return index;
                                    }
                                    // Skips the extra point tests for an entity that is already
                                    // accepted.
                                    continue;
                                }
                            }
                        }
                        // other axis test
                        if(entity.size.x + entity.size.y > 4)
                        {
                            bool valid = false;
                            for(int ax = 0; ax < 2 && !valid;ax++)
                            {
                                for(int ay = 0; ay < 2 && !valid; ay++)
                                {
                                    target.x = entity.pos.x - (entity.size.x + (ax * entity.size.x)) * 8f;
                                    target.y = entity.pos.y - (entity.size.y + (ay * entity.size.y)) * 8f;

                                    if (!coneChecked.Contains(entity.id))
                                    {
                                        ang = Mathf.Repeat(Mathf.Atan2(target.y - (position.y), target.x - (position.x)) * Mathf.Rad2Deg + buOff - angleStart, 360f) + angleStart;
                                        if (ang > angleStart && ang < angleEnd)
                                        {
                                            if (((target - position)).sqrMagnitude <= range * range)
                                            {
                                                coneChecked.Add(entity.id);
                                                valid = true;
                                                list[index++] = entity;
                                                if (index == list.Length)
                                                {
                                                    return index;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if (index < list.Length)
            list[index] = null;
        // The debug log lists the cone angle, the result count, the range and each hit's id and
        // name.
        if (showDebug)
        {
            string dbgString = "Angle: " + angle + " - Count: " + index + " - Range: " + range + " :: ( ";
            for (int i = 0; i < index; i++)
            {
                dbgString += list[i].id + "::" + list[i].name + " ";
            }
            dbgString += ")";
            Debug.Log(dbgString);
        }
        return index;
    }
    

    /// <summary>
    /// should not be called by external classes
    /// </summary>
    public virtual void draw(string camera, int xstart, int ystart, int xrange, int yrange)
    {
        // The Environment camera draws under-particles, entities, entity-depth sprite effects and
        // over-particles, in that order. The Gui camera draws only overlays, and any other camera
        // name draws nothing.
        if (camera == "Environment")
        {
            if (underParticleManager != null)
                underParticleManager.Draw(xstart, ystart, xrange, yrange);
            drawEntities();
            spriteEffects.draw(EffectDepth.Entity);
            if (overParticleManager != null)
                overParticleManager.Draw(xstart, ystart, xrange, yrange);
        }
        if(camera == "Gui")
        {
            drawEntitiesOverlay();
        }
    }
    protected void drawEntities()
    {
        Entity entity;
        // List order is draw order; killed and invisible entities are skipped.
        for (int i = 0; i < this.entities.Count; i++)
        {
            entity = this.entities[i];
            if (entity._killed) { continue; }
            if (!entity.visible) { continue; }
            entity.draw();
        }
    }


    protected void drawEntitiesOverlay()
    {
        Entity entity;
        // Uses the same killed and visible filters as drawEntities.
        for (int i = 0; i < this.entities.Count; i++)
        {
            entity = this.entities[i];
            if (entity._killed) { continue; }
            if (!entity.visible) { continue; }
            entity.drawOverlay();
        }
    }

    /// <summary>
    /// passes onGUI events on to every entity.
    /// </summary>
    public void onGUI()
    {
        Entity entity;
        // Unlike the draw passes, this reaches killed and invisible entities too.
        for (int i = 0; i < this.entities.Count; i++)
        {
            entity = this.entities[i];
            entity.onGUI();
        }
    }

    /// <summary>
    /// should not be called by external classes
    /// </summary>
    public virtual void drawGizmos()
    {
        // Does nothing outside the editor; inside it, every entity draws gizmos, killed ones
        // included.
        if (!UnityEngine.Application.isEditor) { return; }

        Entity entity;
        for (int i = 0; i < this.entities.Count; i++)
        {
            entity = this.entities[i];
            entity.drawGizmos();
        }
    }

    private static long HashKey(int x, int y)
    {
        // Puts x in the high 32 bits and y, cast to uint, in the low 32 bits so a negative y
        // cannot sign-extend over x. (1,-1) gives 0x00000001FFFFFFFF and (-1,0) gives
        // 0xFFFFFFFF00000000, so each cell pair has its own key.
        return ((long)x << 32) | (uint)y;
    }

    /// <summary>
    /// Picks columns at random without repeats and scans each one vertically until onValidatePoint
    /// accepts a point. It stops when amount points are accepted or the columns run out. A seed of
    /// 0 means a default-seeded Random, so results differ between runs.
    /// </summary>
    public static void getRandomValidLocations(Rect bounds, int amount, bool top, OnValidatePoint onValidatePoint, int seed = 0)
    {
        System.Random rng = null;
        if (seed == 0)
            rng = new System.Random();
        else
            rng = new System.Random(seed);

        List<int> xPointList = new List<int>();

        // One entry for each integer x in [xMin, xMax).
        for (int i = (int)bounds.xMin; i < (int)bounds.xMax; i++)
            xPointList.Add(i);

        int currentSize = xPointList.Count;
        int sy, ey;
        int direction = 1;

        for (; currentSize > 0 && amount > 0; currentSize--)
        {
            int bu2 = rng.Next(currentSize - 1);

            // When top is true, every column is scanned upward from yMin. Otherwise each column
            // scans in a direction chosen by a coin flip.
            if (top || rng.NextDouble() > 0.5f)
            {
                direction = 1;
                sy = (int)bounds.yMin;
                ey = (int)bounds.yMax;
            }
            else
            {
                direction = -1;
                sy = (int)bounds.yMax;
                ey = (int)bounds.yMin;
            }

            int x = xPointList[bu2];
            // The scan stops before reaching ey, so that edge is never tested.
            for (int y = sy; y != ey; y += direction)
            {
                if (onValidatePoint(x, y))
                {
                    amount--;
                    // The loop only runs while amount > 0, so after the decrement amount is at
                    // least 0 and the scan always ends at the first accepted point in a column.
                    if (amount >= 0)
                        break;
                }
            }

            // Swap-removal moves the last active entry into the used slot, and the loop header
            // then shrinks the range. From [5,6,7,8], picking index 1 leaves [5,8,7] active.
            xPointList[bu2] = xPointList[currentSize - 1];
        }
    }
}
