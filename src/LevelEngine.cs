/*
 * Builds and draws the tile layers of a world and runs the overworld's day and night cycle, music
 * choice and planetoid counts. EdgeMap holds the terrain grid and four render layers; every edit
 * goes through a bounds check and then refreshes the layers that read the changed data.
 * CalculateWorldMesh rebuilds the layer meshes around a view centre each time it runs, and the
 * draw methods then render those meshes. EdgeOverworld gets its magnetosphere from
 * EdgeOverworldSettings in loadLevel and builds its planetoid list later, in OnReady. It then
 * advances a countdown and a transition timer in update, and these drive the lighting, the sky and
 * the music.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using Jurassic;
using Lidgren.Network;

#region LevelEngines

/// <summary>
/// Holds the terrain grid and the foreground, platform, background and state layers that turn it
/// into meshes. The terrain and the data arrays are indexed [y, x].
/// </summary>
public class EdgeMap {

    #region Constants
    public const int TILES_PER_Y = 4;
    public const int TILES_PER_X = 7;
    /// <summary>
    /// Lookup indexed by a bitmask of the NORTH/EAST/SOUTH/WEST flags. For example, NORTH|SOUTH is
    /// 1|4 = 5, which the constructor maps to 6. Only the 16 masks from 0 to 15 are assigned; the
    /// rest stay 0.
    /// </summary>
    public static int[] EDGES = new int[64];
    /// <summary>
    /// Indexed by a single side flag. Only the four single-side entries get a nonzero value.
    /// </summary>
    public static int[] OVERLAY = new int[16];
    public static int[] SIDES = new int[] { 1, 2, 4, 8 };
    const int NORTH = 1 << 0;
    const int EAST = 1 << 1;
    const int SOUTH = 1 << 2;
    const int WEST = 1 << 3;
    #endregion

    #region Variables
    public Tile[,] terrain;

    public ushort[,] foregroundData;
    public ushort[,] backgroundData;
    public ushort[,] stateData;

    /// <summary>
    /// The render layers are built in the constructor, so every method below assumes they are
    /// non-null.
    /// </summary>
    StateLayer states = null;
    ForegroundLayer foreground = null;
    PlatformLayer platforms = null;
    BackgroundLayer background = null;

    public int width = 0;
    public int height = 0;
    #endregion

    #region Additional Structures
    public BiomeMapping biomeMapping;
    #endregion

    public TileHealth tileHealther;

    public EdgeMap(BiomeMapping biomeMapping, string name, int tileSize, EdgeWorld world,
        Tile[,] terrain, ushort[,] foregroundData, ushort[,] backgroundData, ushort[,] stateData, int width, int height) {
        // The static tables are refilled each time an EdgeMap is constructed. Every instance
        // writes the same values, so they are shared safely across maps.
        EDGES[0] = 2;
        EDGES[NORTH | EAST | SOUTH | WEST] = 4;
        EDGES[NORTH | SOUTH] = 6;
        EDGES[EAST | WEST] = 13;
        EDGES[EAST | SOUTH | WEST] = 1;
        EDGES[SOUTH] = 3;
        EDGES[SOUTH | WEST] = 5;
        EDGES[NORTH | SOUTH | WEST] = 8;
        EDGES[WEST] = 10;
        EDGES[NORTH | WEST] = 12;
        EDGES[NORTH | EAST | WEST] = 15;
        EDGES[NORTH] = 17;
        EDGES[NORTH | EAST] = 19;
        EDGES[NORTH | EAST | SOUTH] = 22;
        EDGES[EAST] = 24;
        EDGES[EAST | SOUTH] = 26;
        OVERLAY[SOUTH] = 7;
        OVERLAY[WEST] = 14;
        OVERLAY[NORTH] = 21;
        OVERLAY[EAST] = 28;
        this.terrain = terrain;
        this.width = width;
        this.height = height;
        this.foregroundData = foregroundData;
        this.backgroundData = backgroundData;
        this.stateData = stateData;
        this.biomeMapping = biomeMapping;
        this.foreground = new ForegroundLayer(this, name, tileSize, world, foregroundData, width, height);
        this.foreground.color = new Color(0.98f, 0.8f, 1f);

        // The platform layer reads the same foregroundData array as the foreground layer, so both
        // must be refreshed whenever a foreground value changes.
        this.platforms = new PlatformLayer(this, name, tileSize, world, foregroundData, width, height);
        this.platforms.color = Color.white;

        this.background = new BackgroundLayer(this, name, tileSize, world, backgroundData, width, height);
        this.background.color = new Color(1f, 0.5f, 0.28f);

        this.states = new StateLayer(this, name, tileSize, world, stateData, width, height);
    }
    
    /// <summary>
    /// Refreshes all four layers for one cell. Coordinates outside the map are ignored silently
    /// rather than throwing.
    /// </summary>
    public void updateTile(int x, int y) {
        #region Bounds Checking
        if (x < 0 || x >= width || y < 0 || y >= height)
            return;
        #endregion

        platforms.updateTile(x, y);
        foreground.updateTile(x, y);
        background.updateTile(x, y);
        states.updateTile(x, y);
    }

    /// <summary>
    /// A foreground change refreshes every layer, because the platform, background and state layers
    /// depend on the foreground. A background or state change refreshes only its own layer. Any
    /// other LayerType does nothing.
    /// </summary>
    public void updateTile(LayerType layer, int x, int y) {
        #region Bounds Checking
        if (x < 0 || x >= width || y < 0 || y >= height)
            return;
        #endregion

        if (layer == LayerType.Foreground) {
            platforms.updateTile(x, y);
            foreground.updateTile(x, y);
            background.updateTile(x, y);
            states.updateTile(x, y);
        } else if (layer == LayerType.Background) {
            background.updateTile(x, y);
        } else if (layer == LayerType.State) {
            states.updateTile(x, y);
        }
    }

    /// <summary>
    /// Writes the terrain type and then refreshes the dependent layers. A foreground edit refreshes
    /// the platforms, foreground and background but not the states. Layers other than Foreground
    /// and Background are ignored.
    /// </summary>
    public void setTile(LayerType layer, int x, int y, TerrainType terrain) {
        #region Bounds Checking
        if (x < 0 || x >= width || y < 0 || y >= height)
            return;
        #endregion

        if (layer == LayerType.Foreground) {
            this.terrain[y,x].foreground = terrain;
            platforms.updateTile(x, y);
            foreground.updateTile(x, y);
            background.updateTile(x, y);
        } else if (layer == LayerType.Background) {
            this.terrain[y,x].background = terrain;
            background.updateTile(x, y);
        }
    }

    /// <summary>
    /// State is stored only on cells with a non-empty foreground. Setting the state of an empty
    /// cell is dropped.
    /// </summary>
    public void setTileState(int x, int y, TileState state) {
        if (x < 0 || x >= width || y < 0 || y >= height)
            return;
        if (terrain[y, x].foreground == TerrainType.Empty)
            return;

        terrain[y, x].state = state;
        this.states.updateTile(x, y);
    }

    /// <summary>
    /// The range arguments are not used. Each draw call renders whatever mesh the last
    /// CalculateWorldMesh left in that layer.
    /// </summary>
    public void drawBackground(int xstart, int ystart, int xrange, int yrange) {
        background.Draw();
    }

    public void drawPlatforms(int xstart, int ystart, int xrange, int yrange) {
        platforms.Draw();
    }

    public void drawForeground(int xstart, int ystart, int xrange, int yrange) {
        foreground.Draw();
    }

    public void drawState(int xstart, int ystart, int xrange, int yrange) {
        states.Draw();
    }

    /// <summary>
    /// (xstart, ystart) is the view centre. The inner window reaches half a range on each side and
    /// is clamped to the map. For example, xstart 100, xrange 40 and width 500 give an inner window
    /// of 80 to 120.
    /// </summary>
    public void CalculateWorldMesh(int xstart, int ystart, int xrange, int yrange, EdgeWorld world) {
        int clampedXStart = Mathf.Clamp(xstart - xrange / 2, 0, width);
        int clampedYStart = Mathf.Clamp(ystart - yrange / 2, 0, height);
        int clampedXEnd = Mathf.Clamp(xstart + xrange / 2, 0, width);
        int clampedYEnd = Mathf.Clamp(ystart + yrange / 2, 0, height);
        // Widens the draw window by 15 tiles on each side. In the example above, xrange becomes 70
        // and the draw window becomes 65 to 135.
        xrange += 30;
        yrange += 30;

        #region Net Chunk Setup
        // On a client, the chunk under each corner of the inner window is checked. If any known
        // chunk is not yet ready, the method returns before any layer is reset. A corner with no
        // chunk record does not block the rebuild.
        if (gc.net.IsClient) {
            WorldNetChunk chunk;
            if (ENet.i.getWorldNetChunk(clampedXStart, clampedYStart, world.worldID, out chunk)) {
                if (!chunk.chunkReady) {
                    return;
                }
            }
            if (ENet.i.getWorldNetChunk(clampedXEnd, clampedYStart,  world.worldID, out chunk)) {
                if (!chunk.chunkReady) {
                    return;
                }
            }
            if (ENet.i.getWorldNetChunk(clampedXEnd, clampedYEnd,  world.worldID, out chunk)) {
                if (!chunk.chunkReady) {
                    return;
                }
            }
            if (ENet.i.getWorldNetChunk(clampedXStart, clampedYEnd, world.worldID, out chunk)) {
                if (!chunk.chunkReady) {
                    return;
                }
            }
        }

        int drawXStart = Mathf.Clamp(xstart - xrange / 2, 0, width);
        int drawYStart = Mathf.Clamp(ystart - yrange / 2, 0, height);
        int xend = Mathf.Clamp(xstart + xrange / 2, 0, width);
        int yend = Mathf.Clamp(ystart + yrange / 2, 0, height);
        #endregion
        
        // All four layers are reset before any tile is recalculated, so each rebuild starts from
        // empty meshes.
        background.Reset(true);
        platforms.Reset(false);
        foreground.Reset(true);
        states.Reset(false);

        for (int x = drawXStart; x < xend; x++) {
            for (int y = drawYStart; y < yend; y++) {
                // OnDrawTile runs for every cell in the widened draw window. Mesh work happens
                // only for cells strictly inside the inner window.
                world.OnDrawTile(x, y);
                if (x > clampedXStart && x < clampedXEnd && y > clampedYStart && y < clampedYEnd) {
                    // A dirty cell has its layers refreshed before it is calculated, and then its
                    // flag is cleared so later rebuilds skip the refresh.
                    if (world.getTerrain()[y, x].dirty) {
                        updateTile(x, y);
                        world.getTerrain()[y, x].dirty = false;
                    }
                    // When the platform layer claims the cell, only the background is added and
                    // the foreground and state are skipped. When the foreground claims it, the
                    // state is added, and the background is added only if SkipTile returns false.
                    if (platforms.CalculateTile(x, y, false)) {
                        background.CalculateTile(x, y, true);
                        continue;
                    }
                    if (foreground.CalculateTile(x, y, true)) {
                        states.CalculateTile(x, y, false);
                        if (background.SkipTile(x, y))
                            continue;
                    }
                    background.CalculateTile(x, y, true);
                }
            }
        }
    }



}

/// <summary>
/// Adds to the dynamic world a day and night cycle, planetoid tracking, a player list, music
/// selection and manager objects. Clients create neither the PIOS manager nor run the NPC and rift
/// updates.
/// </summary>
public class EdgeOverworld : EdgeDynamicWorld {
    public Magnetosphere magnetosphere;
    Planetoid[] planetoids;

    SkyManager overworldSky;

    public dfScrollPanel table;

    public System.Random random = new System.Random();

    public List<Rect> planetoidRects = new List<Rect>();
    private HashSet<int> activePlanetoids = new HashSet<int>();
    Planetoid[] nearPlanetoids = new Planetoid[10];

    RiftGenerator riftGenerator;

    /// <summary>
    /// The cycle lengths are counted down by Time.deltaTime in update, so they are in seconds. A
    /// day phase lasts 480, a night phase 240, and the transition between them 30.
    /// </summary>
    public const float dayLength = 480;
    const float nightLength = 240;
    const float transitionLength = 30;
    public float dayNightCountdown = dayLength;
    /// <summary>
    /// While this timer is running, IsDaytime reports the phase being left and update blends the
    /// sky colour.
    /// </summary>
    Timer dayNightTransitionTimer = new Timer(0);
    public bool daytime = true;

    public WorldEventManager worldEventManager;
    /// <summary>
    /// Green channel of the sky colour when the last SetDay or SetNight ran. It is the start point
    /// of the transition blend.
    /// </summary>
    float pastLighting = 0;

    public PartyManager partyManager = new PartyManager();

    public List<SchematicData> globalSchematics = new List<SchematicData>();
    public List<PlayerEntity> players = new List<PlayerEntity>();
    public Dictionary<int, Portal> portals = new Dictionary<int, Portal>();
    public Dictionary<uint, string> stargateWorlds = new Dictionary<uint, string>();

    public DungeonManager dungeonManager;
    public PIOSManager piosManager;
    public NPCManager npcManager;

    #region Music
    int musicDayTrack = 1;
    int musicNightTrack = 1;
    int musicMiningTrack = 1;
    /// <summary>
    /// Gates IncrementMusicTracks, so the track counters advance at most once per expiry.
    /// </summary>
    Timer musicSwitchTimer = new Timer(60);
    #endregion

    #region Constructors
    public EdgeOverworld(string name, int tileSize, TangibleDatabase database) : base(name, tileSize, database) {
        this.riftGenerator = new RiftGenerator(this);
        this.worldEventManager = new WorldEventManager();
        this.dungeonManager = new DungeonManager();
        this.npcManager = new NPCManager();

        // The PIOS manager exists only on non-clients. OnReady registers it with the network only
        // on a server.
        if (!gc.net.IsClient) {
            this.piosManager = new PIOSManager();
        }
    }
    #endregion

    /// <summary>
    /// Returns the seconds left in the current phase, whether it is day or night.
    /// </summary>
    public float getTime() {
        if (IsDaytime())
            return dayNightCountdown;
        return dayNightCountdown;
    }

    static long HashKey(int x, int y) {
        return x | y;
    }

    /// <summary>
    /// Until the transition timer expires, the opposite of daytime is returned. This way a phase
    /// change takes effect only once its 30-second blend finishes.
    /// </summary>
    public bool IsDaytime() {
        if (dayNightTransitionTimer.expired())
            return daytime;
        else return !daytime;
    }

    /// <summary>
    /// Requires a non-null magnetosphere and a planetoid at (x, y). Otherwise the call dereferences
    /// null.
    /// </summary>
    public int GetPlanetoidID(int x, int y) {
        var pnet = magnetosphere.getPlanetoid(x, y);
        return pnet.GetID();
    }

    /// <summary>
    /// The players list is kept in step with entity spawning and removal. Both removal paths drop
    /// player entities from it before the base removal runs.
    /// </summary>
    public override Entity spawnEntity(int type, float x, float y, EntitySettings settings) {
        var ent = base.spawnEntity(type, x, y, settings);
        if (type == (int)EntityType.Player) {
            players.Add((PlayerEntity)ent);
        }
        return ent;
    }

    public override void removeEntity(Entity entity) {
        if (entity.entityTypeID == (int)EntityType.Player) {
            players.Remove((PlayerEntity)entity);
        }
        base.removeEntity(entity);
    }

    public override void forceRemoveEntity(Entity entity) {
        if (entity.entityTypeID == (int)EntityType.Player) {
            players.Remove((PlayerEntity)entity);
        }
        base.forceRemoveEntity(entity);
    }

    /// <summary>
    /// Clients ignore this call, and an unknown GUID is ignored too. A server teaches the schematic
    /// to every linked player entity. When the game is neither client nor server, it teaches only
    /// the local player.
    /// </summary>
    public void AddGlobalSchematic(string schemGUID){
        if (gc.net.IsClient) return;
        var schem = EGame.i.getDatabase().getTangible<SchematicData>(schemGUID);
        if (schem == null) return;
        globalSchematics.Add(schem);
        if(gc.net.IsServer){
            foreach (var link in ENet.i.playerLinks) {
                var pent = link.playerEntity;
                if(pent != null)
                    pent.Container.schematicList.Learn(schemGUID, false); 
            }
        } else {
            EGame.i.getLocalPlayer().Container.schematicList.Learn(schemGUID, false);
        }
    }

    /// <summary>
    /// The settings must be EdgeOverworldSettings, or the cast throws. A missing magnetosphere
    /// leaves the magnetosphere and planetoidRects as they were.
    /// </summary>
    public override void loadLevel(WorldSettings settings) {
        base.loadLevel(settings);
        var planetoidSettings = (EdgeOverworldSettings)settings;

        if (planetoidSettings.magnetosphere != null) {
            Debug.Log("Got magnetosphere!");
            this.magnetosphere = planetoidSettings.magnetosphere;
            this.planetoidRects = magnetosphere.GetPlanetoidRects();
        }
    }

    public Planetoid[] getPlanetoids() {
        return this.planetoids;
    }

    /// <summary>
    /// setTime restarts the day countdown at full length. skipDelay leaves the transition timer
    /// alone, so the change shows at once. The server also broadcasts the change to clients.
    /// </summary>
    public void SetDay(bool setTime = true, bool skipDelay = false) {
        Debug.Log("SetDay!");
        if (gc.net.IsServer) {
            var net = ENet.i.getWorldNet(worldID);
            net.SendDay();
        }
        // Records the current sky green so update can blend from it toward full daylight.
        this.pastLighting = EGame.i.skyColor.g;
        this.daytime = true;
        if (setTime) {
            dayNightCountdown = dayLength;
        }
        if(!skipDelay)
            this.dayNightTransitionTimer.set(transitionLength);
        if (planetoids != null) {
            foreach (Planetoid planet in planetoids) {
                planet.OnDay(this);
            }
        }
    }

    /// <summary>
    /// Mirror of SetDay for night. The countdown restarts at the night length, and the blend target
    /// in update is 0.01.
    /// </summary>
    public void SetNight(bool setTime = true, bool skipDelay = false) {
        Debug.Log("SetDay!");
        if (gc.net.IsServer) {
            var net = ENet.i.getWorldNet(worldID);
            net.SendNight();
        }
        this.pastLighting = EGame.i.skyColor.g;
        this.daytime = false;
        if (setTime) {
            dayNightCountdown = nightLength;
        }
        if (!skipDelay)
            this.dayNightTransitionTimer.set(transitionLength);
        if (planetoids != null) {
            foreach (Planetoid planet in planetoids) {
                planet.OnNight(this);
            }
        }
    }

    /// <summary>
    /// The setup is queued as a message to the Loader thread rather than run at once. Anything that
    /// needs the sky or the planetoids must wait until that message has been handled.
    /// </summary>
    public override void OnReady() {
        
        ThreadEvents.AddThreadMessage(Threads.Loader, (ThreadMessage msg) => {
            overworldSky = new SkyManager(GetSky());
            // Clients only create the sky. The NPC, PIOS and planetoid setup run only on
            // non-clients.
            if (gc.net.IsClient) {
                return;
            }
            this.npcManager.Ready();
            if (gc.net.IsServer) {
                ENet.i.RegisterSubject(this.piosManager);
            }
            if (magnetosphere != null) {
                // Copies the magnetosphere's planetoids into this world's own array, which
                // getPlanetoidIndex and the day and night callbacks use.
                Planetoid[] planets = magnetosphere.getPlanetoids();
                planetoids = new Planetoid[planets.Length];
                for (int i = 0; i < planets.Length; i++) {
                    planetoids[i] = planets[i];
                }
                biomeMapping.SetPlanetoids(planets);
            }
            // Re-applies the phase currently reported, without resetting the countdown or starting
            // a transition. This only notifies the planetoids and, on a server, broadcasts the
            // phase.
            if (IsDaytime()) {
                SetDay(false,true);
            } else {
                SetNight(false,true);
            }
        });


    }

    /// <summary>
    /// Looks up the planetoid's array index. It needs the planetoid array built in OnReady, because
    /// getPlanetoidIndex reads its length.
    /// </summary>
    public bool IsPlanetoidActive(Planetoid planetoid) {
        return activePlanetoids.Contains(getPlanetoidIndex(planetoid));
    }

    /// <summary>
    /// Counts the game's players who are in this world and whose position lies inside the planetoid
    /// bounds. Null entries are skipped.
    /// </summary>
    public int PlanetoidOccupyingPlayers(Planetoid planetoid) {
        int value = 0;

        foreach (var player in EGame.i.getPlayers()) {
            if (player == null) continue;
            if (player.EOSWorld != this) continue;
            if (planetoid.getBounds().Contains(player.pos)) {
                value++;
            }
        }

        return value;
    }

    /// <summary>
    /// Each placeable counts at most once. The inner loop stops at the first point of its area that
    /// lies inside the bounds.
    /// </summary>
    public int PlanetoidPlaceableCount(Planetoid planetoid, string guid) {
        var placeables = placeableLayer.GetPlaceables(guid);
        int value = 0;

        foreach (var pcable in placeables) {
            foreach (var point in pcable.area) {
                if (planetoid.getBounds().Contains(new Vector2(point.x, point.y))) {
                    value++;
                    break;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Counts live, non-null creatures of the given data GUID whose position lies inside the
    /// planetoid bounds.
    /// </summary>
    public int PlanetoidCreatureCount(Planetoid planetoid, string guid) {

        int value = 0;

        foreach (var ent in entities) {
            if (null == ent)
                continue;
            if (ent._killed) {
                continue;
            }
            if (ent.entityTypeID != (int)EntityType.Creature) {
                continue;
            }

            if (planetoid.getBounds().Contains(ent.pos)) {
                var creature = (Creature)ent;
                if (creature.data.guid == guid)
                    value++;
            }
        }

        return value;
    }

    /// <summary>
    /// The same count as PlanetoidCreatureCount, but for holopets.
    /// </summary>
    public int PlanetoidPetCount(Planetoid planetoid, string guid) {

        int value = 0;

        foreach (var ent in entities) {
            if (null == ent)
                continue;
            if (ent._killed) {
                continue;
            }
            if (ent.entityTypeID != (int)EntityType.Holopet) {
                continue;
            }

            if (planetoid.getBounds().Contains(ent.pos)) {
                var holopet = (Holopet)ent;
                if (holopet.data.guid == guid)
                    value++;
            }
        }

        return value;
    }

    public override void draw(string camera, int xstart, int ystart, int xrange, int yrange) {
        base.draw(camera, xstart, ystart, xrange, yrange);
    }

    /// <summary>
    /// Does nothing until the world is ready. isDay is set before base.update, so the base update
    /// sees this frame's phase.
    /// </summary>
    public override void update() {
        if (!ready)
            return;

        partyManager.Update();

        isDay = IsDaytime();
        base.update();
        if (overworldSky != null) {
            overworldSky.Update();
        }

        // The countdown and the sky colour advance only while this is the current world. Other
        // worlds keep their clocks frozen.
        if (EGame.i.currentWorld == this) {
            if (dayNightTransitionTimer.expired()) {
                dayNightCountdown -= Time.deltaTime;
                if (daytime) {
                    EGame.i.skyColor = new Color(0, 1, 1, 1);
                    if (overworldSky != null) {
                        overworldSky.UpdateNight(0);
                    }
                    if (dayNightCountdown < 0f)
                        SetNight();
                } else {
                    if (overworldSky != null) {
                        overworldSky.UpdateNight(1);
                    }
                    EGame.i.skyColor = new Color(0, 0.01f, 1, 1);
                    if (dayNightCountdown < 0f)
                        SetDay();
                }
            } else {
                // During a transition the green channel blends from pastLighting toward 1 for day
                // or 0.01 for night. For example, pastLighting 1, night and ratio 0.5 give Lerp(1,
                // 0.01, 0.5) = 0.505.
                var ratio = dayNightTransitionTimer.ratio();
                float nextLighting = 1;
                if (!daytime) {
                    nextLighting = 0.01f;
                    if (overworldSky != null) {
                        overworldSky.UpdateNight(ratio);
                    }
                } else {
                    if (overworldSky != null) {
                        overworldSky.UpdateNight(1f - ratio);
                    }
                }
                float nextGreen = Mathf.Lerp(pastLighting, nextLighting, ratio);
                EGame.i.skyColor = new Color(0, nextGreen, 1, 1);
            }

        }
        if (overworldSky != null) {
            // Passes the fraction of the phase still left. For example, a day countdown of 240
            // gives 240 / 480 = 0.5.
            overworldSky.UpdateDayNight(daytime, daytime ? dayNightCountdown / dayLength : dayNightCountdown / nightLength);
        }

        updateMusic();

        worldEventManager.Update();

        // Clients stop here, so the NPC and rift updates run only on non-clients.
        if (gc.net.IsClient) {
            return;
        }
        this.npcManager.Update();
        riftGenerator.Update();
    }

    /// <summary>
    /// Picks a music track and ambience from the local player's biome. It needs a magnetosphere for
    /// the mining check.
    /// </summary>
    void updateMusic() {
        if (EGame.i.getLocalPlayer() == null || EGame.i.getLocalPlayer().currentWorld != this)
            return;
        int x = (int)EGame.i.getLocalPlayer().pos.x;
        int y = (int)EGame.i.getLocalPlayer().pos.y;
        Biome biome = this.GetBiome(x, y);
        if (biome != Biome.None) {
            string musicPath = biome.ToString();
            string nextTrack = String.Empty;
            var planetoid = magnetosphere != null ? magnetosphere.getPlanetoid(x, y) : null;
            // The player counts as mining when the background is natural and the depth ratio at
            // their point is above 0.2.
            if (TileRules.IsNatural(GetBackground(x, y)) && planetoid != null && planetoid.GetPointDepthRatio(new Vector2(x,y)) > 0.2f) { // mine time
                EGame.i.ambience.AddPressure(biome.ToString().ToLower() + "dungeon", 10);
                // An even track counter selects the shared "Dungeon17" track, and an odd counter
                // selects a track named after the biome. For example, night counter 1 in biome B
                // gives "Bnight1".
                if (musicMiningTrack % 2 == 0) {

                    nextTrack = "Dungeon17";
                } else {
                    nextTrack = musicPath + "dungeon" + musicMiningTrack;
                }
            } else if (!isDay) {
                EGame.i.ambience.AddPressure(biome.ToString().ToLower() + "nightbiome", 10);
                if (musicNightTrack % 2 == 0) {

                    nextTrack = "Dungeon17";
                } else {
                    nextTrack = musicPath + "night" + musicNightTrack;
                }
            } else {
                EGame.i.ambience.AddPressure(biome.ToString().ToLower() + "biome", 10);
                if (musicDayTrack % 2 == 0) {

                    nextTrack = "Dungeon17";
                } else {
                    nextTrack = musicPath + musicDayTrack;
                }
            }
            // The Primal biome overrides the earlier choice and uses the mining counter, whether
            // or not the player is mining.
            if (biome == Biome.Primal) {
                if (musicMiningTrack % 2 == 0) {

                    nextTrack = "Dungeon17";
                } else {
                    nextTrack = musicPath + "primaldungeon";
                }
            }
            EGame.i.music.AddPressure(nextTrack,10);
        }
    }

    /// <summary>
    /// Does nothing until musicSwitchTimer expires. Each expiry advances all three counters
    /// together.
    /// </summary>
    public void IncrementMusicTracks() {
        if (musicSwitchTimer.expired()) {
            musicSwitchTimer.reset();
            musicDayTrack += 1;
            musicNightTrack += 1;
            musicMiningTrack += 1;
            // The day counter cycles 1 to 4, while the night and mining counters cycle 1 to 2. The
            // night and mining counters therefore alternate between a biome track and "Dungeon17"
            // on every switch.
            if (musicDayTrack > 4)
                musicDayTrack = 1;   
            if (musicNightTrack > 2)
                musicNightTrack = 1;
            if (musicMiningTrack > 2)
                musicMiningTrack = 1;
        }
    }

    

    /// <summary>
    /// Linear search by reference. It returns -1 when the planetoid is not in the array.
    /// </summary>
    private int getPlanetoidIndex(Planetoid planetoid) {
        for (int i = 0; i < planetoids.Length; i++) {
            if (planetoid == planetoids[i]) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// A rule that requires both day and night can never pass, because exactly one of the two
    /// checks fails.
    /// </summary>
    public static bool ValdateEventRules(EdgeOverworld world, GlobalEventData data) {
        if (data.requireDay && !world.IsDaytime())
            return false;
        if (data.requireNight && world.IsDaytime())
            return false;
        return true;
    }

    public override TerrainType GetBackground(int x, int y) {
        return base.GetBackground(x, y);
    }

    /// <summary>
    /// Maps the cycle to a slot: 0 to 64 across the day and 64 to 96 across the night.
    /// </summary>
    public int getQuarterHour() {
        int sections = 64;
        int backgroundSections = 32;
        if (daytime) {
            // The transition time counts as part of the phase. With countdown 480 and ratio 0, the
            // flow is 480 + 30 - 480 - 30 = 0, giving slot 0. With countdown 0 and ratio 1, the
            // flow is 510 / 510 = 1, giving slot 64.
            var currentFlow = dayLength + transitionLength - dayNightCountdown - (1 - Mathf.Clamp(dayNightTransitionTimer.ratio(), 0, 1)) * transitionLength;
            currentFlow /= dayLength + transitionLength;
            return (int)(sections * currentFlow);
        } else {

            var currentFlow = nightLength + transitionLength - dayNightCountdown - (1 - Mathf.Clamp(dayNightTransitionTimer.ratio(), 0, 1)) * transitionLength;
            currentFlow /= nightLength + transitionLength;
            // Night is offset by the 64 day slots and spread over 32 more, so slots run from 64 to
            // 96.
            return (int)(sections + backgroundSections * currentFlow);
        }
    }
}

/// <summary>
/// Carries the magnetosphere into EdgeOverworld.loadLevel, which casts the world settings to this
/// type.
/// </summary>
public class EdgeOverworldSettings : EdgeDynamicWorldSettings {
    public Magnetosphere magnetosphere;
}
#endregion
