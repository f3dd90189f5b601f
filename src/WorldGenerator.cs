/*
 * Builds a tile world in a fixed sequence. Generate seeds one shared System.Random and wraps the
 * caller's terrain grid in a GenerationWorld and a WorldSculpt. It then runs the DoProcess hook,
 * places predefined events, formations and loot placeables, and packs the results into an
 * EdgeDynamicWorldSettings for the completion callback. Predefined events are fitted onto shuffled
 * feature points taken from the sculpt and recorded as rectangles, so later events cannot overlap
 * them, and they may override the biome GetBiome reports inside their area. Placeables go through
 * AddPlaceable, which checks or clears their footprint in terrain and stores the result in the
 * shared createdLayer. Outpost events only find their outposts if LoadOutposts has run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LibNoise;
using UnityEngine;
using Lidgren.Network;
using X = f.S.A;
public class WorldGenerator
{
    /// <summary>
    /// Single random source for the whole run; it is handed to WorldSculpt and drawn from by event
    /// and placeable placement, so adding or reordering any draw shifts every later random result.
    /// </summary>
    protected System.Random alu;

    /// <summary>
    /// Set up in Generate, filled by GenerateFormations and handed on to the settings object.
    /// </summary>
    protected FormationManager formationManager = new FormationManager();

    //all of our tilegeneration. 2d array from bottom left.
    public Tile[,] terrain;

    //store our seed.
    private int seed;

    //width and height 
    protected int width;

    protected int height;

    //string label.
    protected string name;

    //file of tile sheet
    protected string tilesetSheet;

    //the tag used for the info.
    private WorldInfoTag[,] worldInfo;

    /// <summary>
    /// Passed by ref to WorldSculpt.DoOutpost for each stamped outpost and given to the settings as
    /// the same list object.
    /// </summary>
    public List<Point> tilesUnaffected = new List<Point>();

    //outpost worlds.
    public Dictionary<string, EdgeDynamicWorld> outpostWorlds = new Dictionary<string, EdgeDynamicWorld>();

    //make sure we dont place other events.
    public List<Rect> predefinedEventAreas = new List<Rect>();
	/// <summary>
	/// Only events with stages and a biomeOverride other than None are added; GetBiome returns the
	/// override of the first one whose rectangle holds the point.
	/// </summary>
	public List<PredefinedEventDefinition> predefinedEventsBiomeOverrides = new List<PredefinedEventDefinition> ();
    
    //our biomemapping
    public BiomeMapping biomeMapping;

    //our generating world
    public GenerationWorld generationWorld;

    /// <summary>
    /// Set in Generate; AddPlaceable with a GUID looks it up here, while event and loot lookups go
    /// through EGame.instance instead.
    /// </summary>
    protected TangibleDatabase database;

    //lists the vector of the created layer and predefined events.
    private PlaceableLayerDefine createdLayer = new PlaceableLayerDefine();
    /// <summary>
    /// Only events with at least one stage are recorded here and passed to the settings; stageless
    /// events still reserve their area in predefinedEventAreas.
    /// </summary>
    private List<PredefinedEventDefinition> predefinedEvents = new List<PredefinedEventDefinition>();

    public WorldGenerator()
    {
        // Runs the generation config setup on every construction, before any Generate call.
        WorldGenerationConfigs.Setup();
    }

    //get our random seed.
    public int RandomSeed
    {
        // Returns the value drawn from alu in Generate, not the seed argument; since Next() is
        // never negative it is never -1.
        get { return seed; }
    }

    //get our sculpture
    public WorldSculpt Sculpt { get; private set; }

    //generate the following: seed(-1 for random, name, tileset, terrain, width, height, listener)
    public virtual void Generate(TangibleDatabase database, int seed, string name, string tilesetSheet, Tile[,] terrain, int width, int height, newOnWorldGenerationComplete complete, object userData)
    {
        // -1 gives an unseeded generator, so every run differs; any other value gives the same
        // random sequence each time.
        if (seed != -1)
        {
            this.alu = new System.Random(seed);
        }
        else
        {
            this.alu = new System.Random();
        }

        this.seed = this.alu.Next();

        this.width = width;
        this.height = height;
        this.terrain = terrain;

        this.name = name;
        this.database = database;
        this.tilesetSheet = tilesetSheet;

        // Built around the caller's terrain and createdLayer; AddPlaceable later hands it to
        // Placeable.GetValidFixtureArea.
        this.generationWorld = new GenerationWorld(this.width, this.height, this.terrain, this.createdLayer);

        this.biomeMapping = new BiomeMapping();
        // Indexed [height, width] like terrain and only handed to WorldSculpt.
        this.worldInfo = new WorldInfoTag[this.height, this.width];
        this.Sculpt = new WorldSculpt(this, this.terrain, this.worldInfo, this.alu, width, height);
        // Subclass hook that does nothing in the base class; every later step reads the terrain
        // and the Sculpt feature lists as they stand when it returns.
        this.DoProcess(userData);
        LoadingUI.SetProgress(0.4f);

        Debug.Log("Mission Go!! A good day to die!");
        GeneratePredefinedEvents();
        Debug.Log("Generated PredefinedEvents!");
        LoadingUI.SetProgress(0.6f);
        // Receives the seed argument as given, which can be -1, not the value in RandomSeed; it
        // must run before GenerateFormations.
        formationManager.Setup(seed, width, height);
        Debug.Log("Generated formations");
        LoadingUI.SetProgress(0.7f);
        GenerateFormations();
        LoadingUI.SetProgress(0.8f);
        Debug.Log("Generated Placeables");
        GeneratePlaceables();
        Debug.Log("Generated Placeables!");
        // GetWorldSettings lets a subclass supply a derived settings type; Settings then fills in
        // the shared fields before the callback sees it.
        var settings = GetWorldSettings();
        LoadingUI.SetProgress(0.9f);
        this.Settings(settings);
        complete(settings);
        Debug.Log("Done generating world!");
    }

    //its kinda like a overrider.
    //its used mostly in for the comets and infested biomes. Also used in to make sure that its not overlapping areas in the world.
    public virtual Biome GetBiome(int x, int y)
    {
        // Checks override events in insertion order. Rect.Contains includes the lower edges and
        // excludes the upper ones, so an event at (100, 200) sized (50, 30) covers x 100 to 149
        // and y 200 to 229. With no match the base biome mapping decides.
        Vector2 point = new Vector2((float)x, (float)y);
        for (int i = 0; i < this.predefinedEventsBiomeOverrides.Count; i++)
        {
			//go through and make sure we're not overlapping biome areas.
            if (this.predefinedEventsBiomeOverrides[i].data.stages.Length == 0)
            {
                continue;
            }
            Biome biomeOverride = this.predefinedEventsBiomeOverrides[i].data.biomeOverride;
            if (biomeOverride == Biome.None)
            {
                continue;
            }
            var inRange = new Rect
            {
                position = new Vector2(this.predefinedEventsBiomeOverrides[i].position.x, this.predefinedEventsBiomeOverrides[i].position.y),
                size = new Vector2(this.predefinedEventsBiomeOverrides[i].size.x, this.predefinedEventsBiomeOverrides[i].size.y)
            };
            if (!inRange.Contains(point))
            {
                continue;
            }
            return biomeOverride;
        }
        return this.biomeMapping.GetBiome(x, y);
    }

    protected virtual void GeneratePredefinedEvents()
    {
        // Nothing is placed without a running game instance, since the event data comes from its
        // database.
        if(EGame.instance == null) return;
        
        Rect area = new Rect(0, 0, width, height);

        List<PredefinedEventData> events = EGame.instance.getDatabase().getTangibles<PredefinedEventData>();
        // Buckets are indexed [requiredBiome, placement], and 7 and 5 bound those enum values.
        // Unique events go in specialEvents so they can be removed once placed.
        List<PredefinedEventData>[,] specialEvents = new List<PredefinedEventData>[7, 5];
        List<PredefinedEventData>[,] events2 = new List<PredefinedEventData>[7, 5];
        foreach (PredefinedEventData evt in events)
        {
            if (events2[(int)evt.requiredBiome, (int)evt.placement] == null) events2[(int) evt.requiredBiome, (int) evt.placement] = new List<PredefinedEventData>();
            if (specialEvents[(int) evt.requiredBiome, (int) evt.placement] == null) specialEvents[(int) evt.requiredBiome, (int) evt.placement] = new List<PredefinedEventData>();

            if (evt.unique) specialEvents[(int) evt.requiredBiome, (int) evt.placement].Add(evt);
            else events2[(int) evt.requiredBiome, (int) evt.placement].Add(evt);
        }


        // Index 0 stays null, so list index i equals the WorldPlacementRule value it is cast to
        // and the placement column of the buckets; the four lists must stay in the order of those
        // rule values.
        List<LinkedList<Vector2>> lists = new List<LinkedList<Vector2>>();
        lists.Add(null);
        lists.Add(new LinkedList<Vector2>(Sculpt.planetoidMiddleFeatures));
        lists.Add(new LinkedList<Vector2>(Sculpt.planetoidTopFeatures));
        lists.Add(new LinkedList<Vector2>(Sculpt.planetoidInsideFeatures));
        lists.Add(new LinkedList<Vector2>(Sculpt.planetoidFloatFeatures));

        new List<Vector2>().Shuffle();

        // Counts placed events and rotates which bucket entry is tried first at each point: with 3
        // events and craziness 4, j = 0 picks index 1 through Mathf.Repeat.
        int craziness = 0;
        for (int i = 1; i < lists.Count; i++)
        {
            // Progress runs from 0.4 for the first list to 0.46 for the last.
            LoadingUI.SetProgress(0.4f + (i - 1) / 5f * 0.1f);

            // Shuffling and removal act on this LinkedList copy; the Sculpt's own feature lists
            // are not changed.
            lists[i].Shuffle();

            Debug.Log(((WorldPlacementRule)i) + "PlacementRule: " + lists[i].Count);
            

            var current = lists[i].First;

            while (current != null)
            {
                var coordinates = current.Value;

                int x = (int)coordinates.x;
                int y = (int)coordinates.y;
                // Goes through GetBiome, so the areas of override events placed earlier in this
                // run change the biome that later points see.
                Biome biome = GetBiome(x, y);

                // Unique events for this biome and rule are tried exclusively until all have been
                // placed; only then do the regular ones get a turn.
                var listEvents = (specialEvents[(int)biome, i] != null && specialEvents[(int)biome, i].Count != 0) ? specialEvents[(int)biome, i] : events2[(int) biome, i];

                if (listEvents == null)
                {
                    current = current.Next;
                    continue;
                }

                bool success = false;
                
                for (int j = 0; j < listEvents.Count; j++)
                {
                    // Reset on each try because an outpost depth offset and the height shift below
                    // both change y.
                    x = (int)coordinates.x;
                    y = (int)coordinates.y;
                    var evt = listEvents[(int)Mathf.Repeat((float)(j + craziness), (float)listEvents.Count)];

                    int eventWidth = 0;
                    int eventHeight = 0;
                    EdgeDynamicWorld outpostWorld = null;
                    
                    if (evt.outpostFiles.Length != evt.outpostDepthOffsets.Length)
                    {
                        Debug.LogError("Outpost files & depth offsets missmatch");
                    }

                    // random out post!
                    if (evt.outpostFiles.Length > 0)
                    {
                        // One outpost file is chosen at random, and the depth offset at the same
                        // index moves the anchor row.
                        int rand = alu.RandomIndex(evt.outpostFiles.Length);
                        string outpostFile = evt.outpostFiles[rand];

                        // Outposts are only looked up here, so LoadOutposts must have run; a
                        // missing or null entry skips to the next candidate event.
                        if (!outpostWorlds.ContainsKey(outpostFile))
                        {
                            Debug.LogError("Couldn't find outpost for '" + evt.guid + "' expecting: " + outpostFile);
                            continue;
                        }
                        y += evt.outpostDepthOffsets[rand];
                        outpostWorld = outpostWorlds[outpostFile];
                        if (outpostWorld == null)
                        {
                            continue;
                        }
                        eventWidth = outpostWorld.width;
                        eventHeight = outpostWorld.height;
                    }
                    else
                    {
                        eventWidth = evt.width;
                        eventHeight = evt.height;
                    }

                    
                    if(eventWidth == 0 || eventHeight == 0) continue;
                    // The feature row becomes the upper bound, so the event spans rows y -
                    // eventHeight to y - 1 of the original point.
                    y -= eventHeight;
                    // These strict checks keep the event off the last column and row: with width
                    // 2000 and eventWidth 50, x may be at most 1949.
                    if (x < 0 || x + eventWidth >= width || y < 0 || y + eventHeight >= height) continue;
                    // Uses the depth ratio of the event's lowest row: y 2000 in a height of 8000
                    // gives 0.25, which must lie between depthRangeRatio.x and depthRangeRatio.y
                    // inclusive.
                    float offset = (float) y/(float) height;
                    if (evt.depthRangeRatio.x > offset || evt.depthRangeRatio.y < offset) continue;
                    // Only Top and Inside have validators, and Top is given the original anchor
                    // row y + eventHeight; the base versions accept everything.
                    switch ((WorldPlacementRule)i)
                    {
                        case WorldPlacementRule.Top:
                            if (!ValidateWorldPlacementTop(x, eventWidth, y + eventHeight)) continue;
                            break;
                        case WorldPlacementRule.Inside:
                            if (!ValidateWorldPlacementInside(x, y, eventWidth, eventHeight)) continue;
                            break;
                    }

                    // An overlap marks the point as used even if every later candidate also fails,
                    // so the point is dropped from the list afterwards.
                    if (IsOverlappingPredefinedEvent(x, y, eventWidth, eventHeight))
                    {
                        success = true;
                        continue;
                    }

                    // The area is reserved even when the event has no stages and gets no
                    // definition.
                    predefinedEventAreas.Add(new Rect(x, y, eventWidth, eventHeight));

                    if (evt.stages.Length != 0)
                    {
                        var pe = new PredefinedEventDefinition
                        {
                            position = new Point(x, y),
                            size = new Point(eventWidth, eventHeight),
                            data = evt
                        };
                        predefinedEvents.Add(pe);
						if (evt.biomeOverride != Biome.None) {
							this.predefinedEventsBiomeOverrides.Add (pe);
						}
                    }

                    if (outpostWorld != null)
                    {
                        // Hands the outpost, its position and tilesUnaffected by reference to
                        // WorldSculpt.
                        this.Sculpt.DoOutpost(outpostWorld, new Vector2(x, y), ref this.tilesUnaffected);
                    }

                    if (evt.unique)
                    {
                        // Removing the event from its only bucket means each unique event is
                        // placed at most once per run.
                        specialEvents[(int)biome, i].Remove(evt);
                    }
                    
                    craziness++;
                    success = true;
                    break;
                }
                if (success)
                {
                    // Next is read before unlinking, because a removed node no longer links to the
                    // rest of the list.
                    var next = current.Next;
                    current.List.Remove(current);
                    current = next;
                }
                else
                {
                    current = current.Next;
                }
            }
        }
    }

    /// <summary>
    /// Tests the candidate against every reserved area, including areas of events without stages.
    /// </summary>
    private bool IsOverlappingPredefinedEvent(int x, int y, int width, int height)
    {
        for (int i = 0; i < predefinedEventAreas.Count; i++)
        {
            if (predefinedEventAreas[i].Intersect(new Rect(x, y, width, height)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The base class accepts every placement; subclasses override it to inspect the terrain at x,
    /// width and the anchor row.
    /// </summary>
    public virtual bool ValidateWorldPlacementTop(int x, int width, int y)
    {
        return true;
    }

    public virtual bool ValidateWorldPlacementInside(int x, int y, int width, int height)
    {
        return true;
    }
    
    public void LoadOutposts()
    {
        // Needs EGame.instance and loads every outpost file named by any event. A file named by
        // several events is loaded each time, but only its first result is kept, null included.
        List<PredefinedEventData> events = EGame.instance.getDatabase().getTangibles<PredefinedEventData>();
        foreach (PredefinedEventData data in events)
        {
            if (data.outpostFiles.Length != 0)
            {
                for (int i = 0; i < data.outpostFiles.Length; i++)
                {
                    var outpost = LoadOutpostWorld(data.outpostFiles[i], EGame.instance.getDatabase());

                    if (!outpostWorlds.ContainsKey(data.outpostFiles[i]))
                    {
                        outpostWorlds.Add(data.outpostFiles[i], outpost);
                    }
                }
            }
        }
    }

    private EdgeDynamicWorld LoadOutpostWorld(string path, TangibleDatabase database)
    {
        EdgeDynamicWorld world = new EdgeDynamicWorld(string.Empty, 32, database);
        WorldSave worldSave = null;
        // Outposts are read as TextAssets from Resources under worlds/outposts; a missing asset
        // gives null, which event placement later skips.
        TextAsset textAsset = (TextAsset)Resources.Load("worlds/outposts/" + path);
        if (textAsset == null)
        {
            Debug.LogError("Could not load world from " + path);
            return null;
        }

        var bites = textAsset.bytes;
        var binaryReader = new BinaryReader(new MemoryStream(bites));

        // If the stream cannot be read, the world is still returned, without loadLevel having run.
        if (WorldSave.LoadFromStream(binaryReader, world, out worldSave))
        {
            // Reloads the level from the world's own terrain, size and seed; the callback only
            // logs.
            world.loadLevel(
                new EdgeDynamicWorldSettings() {terrain = world.getTerrain(), width = world.width, height = world.height, seed = world.seed, unthreaded = true},
                (World w, bool success) =>
                {
                    Debug.Log("loaded outpost from:" + path);
                });
        }
        return world;
    }

    //to be overiden.
    protected virtual EdgeDynamicWorldSettings GetWorldSettings()
    {
        // The base class returns a plain settings object; subclasses can return a derived type,
        // which callers such as the preview tool cast back.
        return new EdgeDynamicWorldSettings();
    }

    //get our settings.
    protected virtual void Settings(EdgeDynamicWorldSettings settings)
    {
        // These are reference assignments, so the settings share the lists, terrain, layer and
        // formation manager with this generator.
        settings.name = this.name;
        settings.tilesetSheet = this.tilesetSheet;
        settings.terrain = this.terrain;
        settings.width = this.width;
        settings.height = this.height;
        settings.predefinedEvents = this.predefinedEvents;

        settings.tilesUnaffected = this.tilesUnaffected;
        settings.createdLayer = this.createdLayer;
        settings.formationManager = this.formationManager;
    }

    //add a placeable to the world
    public Placeable AddPlaceable(string placeableGUID, Point point, bool force)
    {
        // Looks the GUID up in the database given to Generate; an unknown GUID gives null before
        // any terrain is checked.
        PlaceableData placeableData = database.getTangible<PlaceableData>(placeableGUID);
        if (placeableData == null)
        {
            return null;
        }
        Placeable result = AddPlaceable(placeableData, point, force);
        return result;
    }

    public Placeable AddPlaceable(PlaceableData data, Point point, bool force)
    {
        // The footprint is requiredArea.x columns from point.x and requiredArea.y rows ending at
        // point.y, so a height of 3 at point.y 100 covers rows 98 to 100. Any cell off the grid
        // rejects the placeable; a filled cell rejects it unless force is set, which empties that
        // cell instead.
        for (int i = 0; i < data.requiredArea.x; i++)
        {
            for (int j = 0; j < data.requiredArea.y; j++)
            {
                int x = i + point.x;
                int y = 1 + j + point.y - (int)data.requiredArea.y;
                if (y >= height || y < 0)
                {
                    return null;
                }
                if (x >= width || x < 0)
                {
                    return null;
                }
                if (terrain[y, x].foreground != TerrainType.Empty)
                {
                    if (!force)
                    {
                        return null;
                    }
                    terrain[y, x].foreground = TerrainType.Empty;
                }
            }
        }
        // With force, row point.y + 1, the row CheckPlaceableFloor treats as floor, gets Rock
        // under each empty column. Otherwise, for background fixtures, empty background cells in
        // the footprint become Rock. Floor takes precedence when both flags are set.
        if (force)
        {
            if ((data.fixtures & FixtureType.Floor) == FixtureType.Floor)
            {
                for (int i = 0; i < data.requiredArea.x; i++)
                {
                    int x = i + point.x;
                    int y = 1 + point.y;
                    if (terrain[y, x].foreground == TerrainType.Empty)
                    {
                        terrain[y, x].foreground = TerrainType.Rock;
                    }
                }
            }
            else if ((data.fixtures & FixtureType.Background) == FixtureType.Background)
            {
                for (int i = 0; i < data.requiredArea.x; i++)
                {
                    for (int j = 0; j < data.requiredArea.y; j++)
                    {
                        int x = i + point.x;
                        int y = 1 + j + point.y - (int)data.requiredArea.y;
                        if (terrain[y, x].background == TerrainType.Empty)
                        {
                            terrain[y, x].background = TerrainType.Rock;
                        }
                    }
                }
            }
        }
        // Returns null without a game instance, after any forced terrain changes above.
        if (EGame.instance == null) return null;
        Point[] area = new Point[(int)(data.requiredArea.x * data.requiredArea.y)];
        Point[] fixture = null;
        FixtureType fixtures = data.fixtures;
        // Tries the eight fixture bits from the lowest up and uses the first one the data allows
        // and the GenerationWorld accepts, so a lower bit wins when several are valid.
        for (int i = 0; i < 8; i++)
        {
            FixtureType fixtureType = (FixtureType)(1 << i);
            if ((fixtures & fixtureType) == fixtureType && Placeable.GetValidFixtureArea(generationWorld, data, fixtureType, point.x, point.y, ref area, ref fixture))
            {
                Placeable placeable = EGame.instance.getPlaceableFactory().Create(data, null, area, fixture, fixtureType, true);
                createdLayer.AddPlaceable(placeable);
                return placeable;
            }
        }
        return null;
    }

    //insert a placeable into the world.
    public void InsertPlaceable(Placeable placeable, Vector2 offset)
    {
        // A zero offset adds the same instance. Otherwise a new placeable is built with every area
        // and fixture point shifted by the offset truncated to int (2.7 becomes 2), and its custom
        // data is built from the original's.
        if (offset != Vector2.zero)
        {
            Point[] point = new Point[placeable.area.Length];
            Point[] point2 = new Point[placeable.fixture.Length];
            for (int i = 0; i < point.Length; i++)
            {
                point[i] = new Point(placeable.area[i].x + (int)offset.x, placeable.area[i].y + (int)offset.y);
            }
            for (int i = 0; i < point2.Length; i++)
            {
                point2[i] = new Point(placeable.fixture[i].x + (int)offset.x, placeable.fixture[i].y + (int)offset.y);
            }
            Placeable placeable2 = EGame.instance.getPlaceableFactory().Create(placeable.data, null, point, point2, placeable.fixtureType, true);
            placeable2.customData = new CustomData(placeable.customData);
            createdLayer.AddPlaceable(placeable2);
        }
        else
        {
            createdLayer.AddPlaceable(placeable);
        }
    }

    //to be overiden
    public virtual void DoProcess(object userData)
    {

    }

    //generate our formations
    public void GenerateFormations()
    {
        // Relies on formationManager.Setup having run first, as Generate does.
        this.formationManager.InitialGeneration(this);
    }

    //generate our placables
    public void GeneratePlaceables()
    {
        if(EGame.instance == null) return;
        double time = NetTime.Now;

        // Each array holds one table per depth band. lootTables feed the dense-spot pass,
        // ceilingTables feed spots whose row y + 1 is solid, and insideTables feed spots whose row
        // y - 1 is solid.
        var lootTables = new NestedLootTableData[] 
        {
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505696)),
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505716)),
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505620)),
        };

        var ceilingTables = new NestedLootTableData[] 
        {
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505653)),
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505580)),
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505483)),
        };

        var insideTables = new NestedLootTableData[] 
        {
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505519)),
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505414)),
            EGame.instance.getDatabase().getTangible<NestedLootTableData>(X.jn(-1639505445)),
        };

        // Each dictionary maps GUID to data for the current band; Add throws if a table lists the
        // same GUID twice.
        Dictionary<string, PlaceableData> declutterings = new Dictionary<string, PlaceableData>();
        Dictionary<string, PlaceableData> furniture = new Dictionary<string, PlaceableData>();
        Dictionary<string, PlaceableData> behind = new Dictionary<string, PlaceableData>();

        Magnetosphere magnetosphere = null;
        // Only an OverworldGenerator supplies a magnetosphere; without one the planetoid pass
        // below never runs.
        if(this is OverworldGenerator) magnetosphere = (this as OverworldGenerator).magnetosphere;
        // A 100 by 100 grid of values from 0 to 999 read at x % 100, y % 100, so the same density
        // pattern repeats across the world every 100 tiles.
        int[,] density = new int[100, 100];
        for (int i = 0; i < 100; i++)
        {
            for (int j = 0; j < 100; j++)
            {
                density[i, j] = this.alu.Next(0, 1000);
            }
        }
        // Each of the three bands covers 1600 rows: band 1 draws y from 1640 up to 3159, keeping
        // 40 rows clear of its edges.
        int depthHeight = 1600;
        PlaceableData dataFromPointer = null;
        for(int z = 0; z < lootTables.Length; z++)
        {
            declutterings.Clear();
            furniture.Clear();
            behind.Clear();

            for (int i = 0; i < lootTables[z].table.Length; i++)
            {
                dataFromPointer = EGame.instance.getDatabase().getTangible<PlaceableData>(lootTables[z].table[i].lootGUID);
                declutterings.Add(dataFromPointer.guid, dataFromPointer);
            }
            for (int i = 0; i < ceilingTables[z].table.Length; i++)
            {
                dataFromPointer = EGame.instance.getDatabase().getTangible<PlaceableData>(ceilingTables[z].table[i].lootGUID);
                furniture.Add(dataFromPointer.guid, dataFromPointer);
            }
            for (int i = 0; i < insideTables[z].table.Length; i++)
            {
                dataFromPointer = EGame.instance.getDatabase().getTangible<PlaceableData>(insideTables[z].table[i].lootGUID);
                behind.Add(dataFromPointer.guid, dataFromPointer);
            }
            // Random tries per band equal the band's area: a width of 2000 gives 3,200,000.
            int attempts = width * depthHeight;

            Planetoid planetoid;
            int pointHash = 0;
            Placeable placeable;

            string lootGUID = string.Empty;
            int baseMinY = z * depthHeight + 40; // Lowest possible Y value
			var baseMaxY = z * depthHeight + depthHeight - 40; // Highest possible Y value
            for (int i = 0; i < attempts; i++)
            {
                lootGUID = string.Empty;
                dataFromPointer = null;
                // x stays 40 tiles from each side, so the neighbour reads at x ± 1 and the cluster
                // shift of 15 stay on the grid.
                int x = this.alu.Next(40, width-40);
                int y = this.alu.Next(baseMinY, baseMaxY);
                if (y + 1 >= height) continue; // an alternate world is shallower than the overworld's depth bands
                // Values below 150, 15% of cells, try the planetoid pass; values above 950, 49 of
                // the 1000 possible, try the dense pass.
                if (density[x % 100, y % 100] < 150 && magnetosphere != null)
                {
                    if (this.terrain[y, x].foreground != TerrainType.Empty)
                    {
                        continue;
                    }
                    // A tile that already holds a placeable home is skipped.
                    pointHash = EdgeWorld.GetPointHash((ushort) x, (ushort) y);
					bool key = generationWorld.placeableLayer.placeableHomes.ContainsKey(pointHash);
					if(key) {
						continue;
					}
					planetoid = magnetosphere.getPlanetoid(x, y);
                    // The spot must lie in a planetoid with a depth ratio above zero.
                    if (planetoid == null || planetoid.GetPointDepthRatio(new Vector2(x, y)) <= 0f)
                    {
                        continue;
                    }
                    // When both diagonal neighbours in row y - 1 are filled and (x, y - 1) is
                    // natural, an inside-table placeable is anchored at row y + requiredArea.y -
                    // 1, so its footprint starts at row y.
                    if (this.terrain[y - 1, x - 1].foreground != TerrainType.Empty &&
                        this.terrain[y - 1, x + 1].foreground != TerrainType.Empty &&
                        TileRules.IsNatural(this.terrain[y - 1, x].foreground))
                    {
                        // A continue here also skips the row y + 1 check for this spot.
                        if (behind.Count == 0) continue;
                        lootGUID = insideTables[z].GetWeightedGUID();
                        if (!behind.ContainsKey(lootGUID))
                        {
                            continue;
                        }
                        dataFromPointer = behind[lootGUID];
                        if (dataFromPointer == null)
                        {
                            continue;
                        }
                        placeable = this.AddPlaceable(dataFromPointer.guid, new Point(x, y + (int)dataFromPointer.requiredArea.y - 1), false);
                        if (placeable != null)
                        {
                            // Next(0, 100) > 50 flips the placeable for 49 of the 100 values.
                            placeable.flipped = this.alu.Next(0, 100) > 50;
                        }
                    }
                    dataFromPointer = null;
                    // Runs the same test on row y + 1 for a ceiling-table placeable, anchored at y
                    // so its footprint ends at row y.
                    if (this.terrain[y + 1, x - 1].foreground != TerrainType.Empty &&
                        this.terrain[y + 1, x + 1].foreground != TerrainType.Empty &&
                        TileRules.IsNatural(this.terrain[y + 1, x].foreground))
                    {
                        if (furniture.Count == 0) continue;
                        lootGUID = ceilingTables[z].GetWeightedGUID();
                        if (!furniture.ContainsKey(lootGUID))
                        {
                            continue;
                        }
                        dataFromPointer = furniture[lootGUID];
                        if (dataFromPointer == null)
                        {
                            continue;
                        }
                        placeable = this.AddPlaceable(dataFromPointer.guid, new Point(x, y), false);
                        if (placeable != null)
                        {
                            placeable.flipped = this.alu.Next(0, 100) > 50;
                        }
                    }
                }
                else if (density[x % 100, y % 100] > 950)
                {
                    if (this.terrain[y, x].foreground != TerrainType.Empty)
                    {
                        continue;
                    }
                    pointHash = EdgeWorld.GetPointHash((ushort)x, (ushort)y);
                    bool key = generationWorld.placeableLayer.placeableHomes.ContainsKey(pointHash);
                    if (key)
                    {
                        continue;
                    }
                    lootGUID = string.Empty;
                    if (declutterings.Count == 0) continue;
                    lootGUID = lootTables[z].GetWeightedGUID();
                    if (!declutterings.ContainsKey(lootGUID))
                    {
                        continue;
                    }
                    dataFromPointer = declutterings[lootGUID];
                    if (dataFromPointer == null)
                    {
                        continue;
                    }
                    // Only the anchor row and the row y + 1 beneath it are tested here;
                    // AddPlaceable checks the rest of the footprint.
                    if (!CheckPlaceableFloor(x, y, dataFromPointer))
                    {
                        continue;
                    }
                    AddPlaceable(dataFromPointer.guid, new Point(x, y), false);

                    // Values above 990 (9 of 1000) add a cluster. x starts 15 to the left and
                    // moves 2 to 4 tiles on each of 7 steps, so the tries land between x - 13 and
                    // x + 13. These tries skip the density and placeable-home checks and rely on
                    // CheckPlaceableFloor and AddPlaceable.
                    if (density[x % 100, y % 100] > 990)
                    {
                        x -= 15;
                        for (int j = 0; j < 7; j++)
                        {
                            x += this.alu.Next(2, 5);
                            if (declutterings.Count == 0) continue;
                            lootGUID = lootTables[z].GetWeightedGUID();
                            if (!declutterings.ContainsKey(lootGUID))
                            {
                                continue;
                            }
                            dataFromPointer = declutterings[lootGUID];
                            if (dataFromPointer == null)
                            {
                                continue;
                            }
                            if (!CheckPlaceableFloor(x, y, dataFromPointer))
                            {
                                continue;
                            }
                            AddPlaceable(dataFromPointer.guid, new Point(x, y), false);
                        }
                    }
                }
            }
        }
        // NetTime.Now counts seconds, so this logs the elapsed time in seconds.
        Debug.Log("GeneratePlaceables took " + (NetTime.Now - time));
        Debug.Log("Generated unique decluttering from tables");
    }

    /// <summary>
    /// The footprint must fit within width, and every column needs an empty tile in row y and a
    /// natural tile in row y + 1; for example, width 3 at x 100 checks columns 100 to 102.
    /// </summary>
    private bool CheckPlaceableFloor(int x, int y, PlaceableData pData)
    {
        if (x + pData.requiredArea.x > width)
        {
            return false;
        }

        for (int k = 0; k < pData.requiredArea.x; k++)
        {
            if (terrain[y, x + k].foreground != TerrainType.Empty ||
                !TileRules.IsNatural(terrain[y + 1, x + k].foreground))
            {
                return false;
            }
        }
        return true;
    }

    public TerrainType GetForeground(int x, int y)
    {
        // Off-grid coordinates read as Empty, so callers can probe past the edges without their
        // own bounds checks.
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            return TerrainType.Empty;
        }
        return terrain[y, x].foreground;
    }

    public TerrainType GetBackground(int x, int y)
    {
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            return TerrainType.Empty;
        }
        return terrain[y, x].background;
    }
}
