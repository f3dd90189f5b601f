/*
 * Builds the overworld terrain. DoProcess runs the base setup, creates a Magnetosphere of
 * planetoid belts and paints it, fills each belt's planetoids with soil patches and ore veins,
 * then carves a start area and places a GreenTube at a fixed spot. Resource generation creates one
 * job per belt. When EGame.i exists the jobs go to worker threads; otherwise they run inline. A
 * CountDownLatch sized to the belt count makes GenerateResources wait until every job has
 * signalled. All jobs share the terrain grid and the biome purchase tables, so calls into a
 * table's Buy are serialized with a lock. The magnetosphere field is also handed to the world
 * settings object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lidgren.Network;
using System.Threading;
using LitJson;

using Random = System.Random;



public class OverworldGenerator : WorldGenerator
{
	/// <summary>
	/// Built in DoProcess; placement checks, resource jobs and Settings all read it, so they depend
	/// on DoProcess having run first.
	/// </summary>
	public Magnetosphere magnetosphere;

	WorldGenerationConfigs configs;

    /// <summary>
    /// Scales planetoid depth into the budget passed to PurchaseTable.Buy, e.g. depth 2 gives 2 *
    /// 250 = 500.
    /// </summary>
    const float buyingPowerModifier = 250f;

    /// <summary>
    /// Scales the number of purchases per planetoid, and also serves as the lower cut for the Clay
    /// roll in RunBeltResources.
    /// </summary>
    const float resourceBuyCountModifier = 0.85f;

    public OverworldGenerator(TangibleDatabase database)
    {
        this.database = database;

    }

	/// <summary>
	/// Accepts a top placement only when both ends of the span, (x, y) and (x + width, y), have a
	/// polygon depth of at least -5. Both points are measured against the polygon of the planetoid
	/// found at (x, y), even when the right end lies elsewhere.
	/// </summary>
	public override bool ValidateWorldPlacementTop( int x, int width, int y )
	{
		Planetoid planetoid = magnetosphere.getPlanetoid(x, y);
		
		Polygon poly = planetoid.getPolygon();

		if (poly.GetPointDepth(new Vector2(x, y)) < -5f)
			return false;

		if (poly.GetPointDepth(new Vector2(x + width, y)) < -5f)
			return false;

		return true;
	}
	
	/// <summary>
	/// Stricter than the top check: every corner of the box must have a depth of at least 5 in the
	/// polygon of the planetoid at (x, y). A box that touches the surface or reaches into shallower
	/// space is refused.
	/// </summary>
	public override bool ValidateWorldPlacementInside( int x, int y, int width, int height )
	{
		Planetoid planetoid = magnetosphere.getPlanetoid(x, y);
		
		Polygon poly = planetoid.getPolygon();

		if (poly.GetPointDepth(new Vector2(x, y)) < 5f)
			return false;
		
		if (poly.GetPointDepth(new Vector2(x + width, y)) < 5f)
			return false;

		if (poly.GetPointDepth(new Vector2(x, y + height)) < 5f)
			return false;
		
		if (poly.GetPointDepth(new Vector2(x + width, y + height)) < 5f)
			return false;


		return true;
	}

	/// <summary>
	/// Order matters here. The base setup runs first, and the magnetosphere must exist and be
	/// painted before GenerateResources reads its planetoids and belts. The start pod is carved
	/// last so its dirt and tube sit on the finished terrain.
	/// </summary>
	public override void DoProcess( System.Object userData )
	{
        double checkPoint = NetTime.Now;

        base.DoProcess(userData);

        LoadingUI.SetProgress(0.10f);
        Debug.Log("starting magnetosphere setup...");
        LoadingUI.InfoText = "Starting generation";
        // Sleep(0) yields the rest of the time slice so other threads, such as the one showing
        // loading progress, can run between stages.
        Thread.Sleep(0);

// THE MAIN GEN OF THE WORLD

        /// setup the world start state
        LoadingUI.SetProgress(0.20f);
        // width and alu come from the base generator; alu is drawn from again later for the
        // per-belt seeds.
        magnetosphere = new Magnetosphere(width, this, alu);
        Sculpt.PaintMagnetosphere( magnetosphere );

        Debug.Log("finished magnetosphere setup...");
        LoadingUI.SetProgress(0.3f);
		LoadingUI.InfoText = ("finished magnetosphere setup...");
        Thread.Sleep(0);

		GenerateResources();

		CreateStartPod(400, 25);

		LoadingUI.InfoText = "Generation complete";

        // Logs the elapsed generation time as the difference of two NetTime.Now readings.
        Debug.Log("setup my lady! Host only waits for others to join, server skips on true..." + (NetTime.Now - checkPoint));

	}
	
	/// <summary>
	/// Returns true when any corner of location lies inside the belt polygon of a planetoid whose
	/// rect intersects it. The planetoid is looked up by the center of the intersecting rect, and
	/// the first matching corner ends the search.
	/// </summary>
	private bool InsidePlanetoidBounds(Rect location)
	{
		List<Rect> rects = magnetosphere.GetPlanetoidRects();
		
		foreach (Rect rect in rects)
		{
			if (rect.Intersect(location))
			{
				Polygon poly = magnetosphere.getPlanetoid((int)rect.center.x, (int)rect.center.y).getBelt();
				
				if (poly.PointInside(new Vector2(location.xMin, location.yMin)))
					return true;
				
				if (poly.PointInside(new Vector2(location.xMin, location.yMax)))
					return true;
					
				if (poly.PointInside(new Vector2(location.xMax, location.yMin)))
					return true;
					
				if (poly.PointInside(new Vector2(location.xMax, location.yMax)))
					return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Lays a 20 by 20 coral-topped dirt mass at (x, y), then runs TileEmpier at three heights
	/// above it and at two offsets to the right, then places the GreenTube at (x, y). A spawned
	/// tube gets autoOpen set to 1; a failed spawn is only logged.
	/// </summary>
	private void CreateStartPod( int x, int y )
	{
		Sculpt.TileRunner(x, y, 20, 20, TerrainType.Dirt, true, 0, 0, TileState.Coral, WorldInfoTag.PlanetoidTop, true, true );

		Sculpt.TileEmpier( x, y - 5, 10, 10, 0, -1, true );
		Sculpt.TileEmpier( x, y - 10, 10, 10, 0, -1, true );
		Sculpt.TileEmpier( x, y - 15, 10, 10, 0, -1, true );
		
		Sculpt.TileEmpier( x + 2, y - 5, 10, 10, 0, -1, true );
		Sculpt.TileEmpier( x + 4, y - 5, 10, 10, 0, -1, true );

        Placeable placeable = AddPlaceable("GreenTube", new Point( x, y ), true);

		if( placeable == null )
		{
			Debug.LogError("Start Tube failed to spawn");
		}
		else
		{
			placeable.customData.set("autoOpen", 1);
		}
	}

	protected override EdgeDynamicWorldSettings GetWorldSettings()
	{
		return new EdgeOverworldSettings();
	}

	/// <summary>
	/// Calls the base first, then casts to EdgeOverworldSettings; the cast holds because
	/// GetWorldSettings returns that type. The magnetosphere is passed as is, so it is null if
	/// DoProcess has not run.
	/// </summary>
	protected override void Settings( EdgeDynamicWorldSettings settings )
	{
		base.Settings(settings);
		
		EdgeOverworldSettings edgeWorld = (EdgeOverworldSettings)settings;

		edgeWorld.magnetosphere = magnetosphere;
	}
	#region RES_SETUP
	/// <summary>
	/// Builds one PurchaseTable per biome, indexed by the biome's byte value so RunBeltResources
	/// can look up tables[(byte)planetoid.getBiome()]. Only Comet, ProtoLife and Dirtball receive
	/// rules; every other index keeps an empty table. Each rule's depth, world-depth and height
	/// ranges are tested with strict bounds in RunBeltResources, and its strength and iteration
	/// ranges size the TileRunner call.
	/// </summary>
	private PurchaseTable<ResourceRule>[] SetupResources()
	{
		// Seven tables, one for each biome byte value from 0 to 6; a biome with a higher value
		// would index outside the array.
		PurchaseTable<ResourceRule>[] tables = new PurchaseTable<ResourceRule>[7];
		
		for (int i = 0; i < 7; i++)
		{
			tables[i] = new PurchaseTable<ResourceRule>( 0 );
			
			switch ( (Biome)(byte)i )
			{
			case Biome.Comet:
				// A planetoidDepthRatio starting at -1 admits any reported ratio above -1, while a
				// start of 0 confines the rule to points with a positive ratio.
				tables[i].Add( 30, true, new ResourceRule() { planetoidDepthRatio = new Range( 0, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0, 0.8f ),
															 terrainType = TerrainType.Aluminum,
															 strengthRange = new Range( 4f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 85, true, new ResourceRule() { planetoidDepthRatio = new Range( 0, 1f ), 
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0, 0.65f ),
															 terrainType = TerrainType.Titanium, 
															 strengthRange = new Range( 4f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 15, true, new ResourceRule() { planetoidDepthRatio = new Range( -1, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0.2f, 0.8f ),
															 terrainType = TerrainType.Uranium,
															 strengthRange = new Range( 5f, 7f ),
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 15, true, new ResourceRule() { planetoidDepthRatio = new Range( -1, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0.05f, 0.95f ),
															 terrainType = TerrainType.Ice,
															 strengthRange = new Range( 4f, 8f ), 
															 iterationRange = new Range( 4f, 8f ) } );
				tables[i].Add( 50, true, new ResourceRule() { planetoidDepthRatio = new Range( 0, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.5f ),														 
															 terrainType = TerrainType.Radium, 
															 strengthRange = new Range( 4f, 6f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 15, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0.8f, 1f ),
															 terrainType = TerrainType.Biomass,
															 strengthRange = new Range( 4f, 8f ), 
															 iterationRange = new Range( 4f, 8f ) } );
                tables[i].Add( 90, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
                                                             worldDepthRatio = new Range( 0, 1f ),
                                                             planetoidHeightRatio = new Range( 0.2f, 0.8f ),
															 terrainType = TerrainType.Aluminum,
															 strengthRange = new Range( 2f, 10f ), 
                                                             iterationRange = new Range( 2f, 10f ) } );
                tables[i].Add( 90, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
                                                             worldDepthRatio = new Range( 0, 1f ),
                                                             planetoidHeightRatio = new Range( 0.2f, 0.8f ),
                                                             terrainType = TerrainType.Ice,
                                                             strengthRange = new Range( 2f, 8f ), 
                                                             iterationRange = new Range( 2f, 8f ) } );

				break;
			case Biome.ProtoLife:
				tables[i].Add( 15, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),	
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 1f ),
															 terrainType = TerrainType.Aluminum,
															 strengthRange = new Range( 5f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 10, true, new ResourceRule() { planetoidDepthRatio = new Range( 0.5f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.6f, 1f ),
															 terrainType = TerrainType.Aluminum,
															 strengthRange = new Range( 4f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 40, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 1f ),
															 terrainType = TerrainType.Titanium,
															 strengthRange = new Range( 5f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 30, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.4f, 0.8f ),
															 terrainType = TerrainType.Uranium,
															 strengthRange = new Range( 5f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 25, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.7f ),
															 terrainType = TerrainType.Ice,
															 strengthRange = new Range( 5f, 7f ), 
															 iterationRange = new Range( 4f, 7f ) } );
				tables[i].Add( 20, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.7f ),
															 terrainType = TerrainType.Biomass,
															 strengthRange = new Range( 5f, 7f ), 
															 iterationRange = new Range( 4f, 7f ) } );
				tables[i].Add( 90, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
                                                             worldDepthRatio = new Range( 0f, 1f ),
                                                             planetoidHeightRatio = new Range( 0f, 0.8f ),
															 terrainType = TerrainType.Aluminum,
															 strengthRange = new Range( 4f, 9f ), 
                                                             iterationRange = new Range( 4f, 11f ) } );
				tables[i].Add( 90, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
                                                             worldDepthRatio = new Range( 0f, 1f ),
                                                             planetoidHeightRatio = new Range( 0f, 0.4f ),
                                                             terrainType = TerrainType.Biomass,
                                                             strengthRange = new Range( 3f, 9f ), 
                                                             iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 90, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
                                                             worldDepthRatio = new Range( 0f, 1f ),
                                                             planetoidHeightRatio = new Range( 0f, 0.4f ),
                                                             terrainType = TerrainType.Titanium,
                                                             strengthRange = new Range( 3f, 9f ), 
                                                             iterationRange = new Range( 3f, 9f ) } );
				break;
			case Biome.Dirtball:
				tables[i].Add( 30, true, new ResourceRule() { planetoidDepthRatio = new Range( 0f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.8f ),
															 terrainType = TerrainType.Aluminum,
															 strengthRange = new Range( 5f, 9f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 30, true, new ResourceRule() { planetoidDepthRatio = new Range( 0f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.8f ),
															 terrainType = TerrainType.Promethium,
															 strengthRange = new Range( 5f, 9f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 65, true, new ResourceRule() { planetoidDepthRatio = new Range( 0f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.65f ),
															 terrainType = TerrainType.Titanium,
															 strengthRange = new Range( 5f, 9f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 65, true, new ResourceRule() { planetoidDepthRatio = new Range( 0f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.65f ),
															 terrainType = TerrainType.Cardice,
															 strengthRange = new Range( 3f, 6f ), 
															 iterationRange = new Range( 3f, 8f ) } );
				tables[i].Add( 30, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.2f, 0.8f ),
															 terrainType = TerrainType.Uranium,
															 strengthRange = new Range( 4f, 6f ), 
															 iterationRange = new Range( 2f, 8f ) } );
				tables[i].Add( 25, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.2f, 0.8f ),
															 terrainType = TerrainType.Chromium,
															 strengthRange = new Range( 4f, 6f ), 
															 iterationRange = new Range( 2f, 8f ) } );
				tables[i].Add( 80, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.05f, 0.95f ),
															 terrainType = TerrainType.Ice,
															 strengthRange = new Range( 2f, 4f ), 
															 iterationRange = new Range( 2f, 4f ) } );
				tables[i].Add( 70, true, new ResourceRule() { planetoidDepthRatio = new Range( 0, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.5f ),														 
															 terrainType = TerrainType.Radium, 
															 strengthRange = new Range( 5f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 70, true, new ResourceRule() { planetoidDepthRatio = new Range( 0, 1f ),
															 worldDepthRatio = new Range( 0, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.5f ),														 
															 terrainType = TerrainType.Cardice, 
															 strengthRange = new Range( 4f, 7f ), 
															 iterationRange = new Range( 3f, 9f ) } );
				tables[i].Add( 80, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.8f, 1f ),
															 terrainType = TerrainType.Biomass,
															 strengthRange = new Range( 2f, 4f ), 
															 iterationRange = new Range( 2f, 6f ) } );
				tables[i].Add( 90, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.2f, 0.8f ),	
															 terrainType = TerrainType.Aluminum,	
															 strengthRange = new Range( 2f, 10f ), 
															 iterationRange = new Range( 2f, 10f ) } );
				tables[i].Add( 100, true, new ResourceRule() { planetoidDepthRatio = new Range( -1f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0.2f, 0.8f ),	
															 terrainType = TerrainType.Radium,	
															 strengthRange = new Range( 2f, 10f ), 
															 iterationRange = new Range( 2f, 10f ) } );
				tables[i].Add( 100, true, new ResourceRule() { planetoidDepthRatio = new Range( 0f, 1f ),
															 worldDepthRatio = new Range( 0f, 1f ),
															 planetoidHeightRatio = new Range( 0f, 0.65f ),
															 terrainType = TerrainType.Titanium,
															 strengthRange = new Range( 3f, 10f ), 
															 iterationRange = new Range( 3f, 10f ) } );
				
				break;
				
			}
		}
		
		return tables;
	}
	#endregion
	
	/// <summary>
	/// Must run after the magnetosphere is built. Every belt gets a job carrying its belt, the
	/// shared tables, a seed and the latch. With EGame.i set, the jobs go to worker threads chosen
	/// by a running index; otherwise each runs inline on this thread. Seeds are drawn from alu in
	/// belt order on this thread, so they don't depend on worker scheduling.
	/// </summary>
	public void GenerateResources()
	{
        PurchaseTable<ResourceRule>[] tables = SetupResources();

        // Hands the planetoid list to biomeMapping before any job reads planetoid biomes.
        biomeMapping.SetPlanetoids(magnetosphere.getPlanetoids());

        // One count per belt; each RunBeltResources call signals exactly once, whether it finished
        // or threw.
        CountDownLatch latch = new CountDownLatch(magnetosphere.Belts.Length);

        int i = 0;

        foreach (PlanetoidBelt belt in magnetosphere.Belts)
        {
			if (EGame.i != null)
			{
            	OnEngineMessage callback = new OnEngineMessage(RunBeltResources);

            	ThreadMessage msg = new ThreadMessage();

            	msg.target = new object[] { belt, tables, alu.Next(), latch };
            	msg.callback = callback;

            	ThreadEvents.AddThreadMessage(ThreadEvents.GetWorker(i++), msg);
			}
			else
			{
				ThreadMessage msg = new ThreadMessage();

            	msg.target = new object[] { belt, tables, alu.Next(), latch };

				// Inline runs set no callback, since RunBeltResources is called directly with the
				// packed target.
				RunBeltResources(msg);
			}
        }

        // Blocks until every belt has signalled; when all jobs ran inline the count is already
        // zero here.
        latch.Wait();
    }

    /// <summary>
    /// Unpacks the job from msg.target in the order GenerateResources packs it: belt, tables, seed,
    /// latch. For every planetoid in the belt it buys a list of rules with a depth-based budget. It
    /// then makes two passes of the same length: the first drops Dirt, Mud or Clay patches at
    /// random solid points, and the second places a vein for each rule whose ranges accept a random
    /// start point.
    /// </summary>
    void RunBeltResources(ThreadMessage msg)
    {
        object[] target = (object[])msg.target;

        PlanetoidBelt belt = (PlanetoidBelt)target[0];
        PurchaseTable<ResourceRule>[] tables = (PurchaseTable<ResourceRule>[])target[1];

        int seed = (int)target[2];

        CountDownLatch latch = (CountDownLatch)target[3];

        try
        {
            // System.Random is not thread safe, so each job uses its own instance, seeded from the
            // value packed by GenerateResources.
            Random rand = new Random(seed);

            ReadOnlyCollection<Planetoid> planetoids = belt.getPlanetoids();

            foreach (Planetoid planetoid in planetoids)
            {
                int buyingPower = (int)(planetoid.getDepth() * buyingPowerModifier);

                Polygon poly = planetoid.getPolygon();

                Rect bounds = planetoid.getBounds();

                // Purchase count is half the bounds area times 0.85, e.g. 40 by 30 bounds give
                // 1200 * 0.5 * 0.85 = 510 purchases.
                int numResourceBuys = (int)((bounds.width * bounds.height) * 0.5f * resourceBuyCountModifier);

                List<ResourceRule> resourcesToSpawn = null;

                // All workers share the same tables array, so Buy calls are made one at a time.
                lock (tables)
                {
                    resourcesToSpawn = tables[(byte)planetoid.getBiome()].Buy(buyingPower, numResourceBuys, true);
                }

                // First pass: one soil patch per bought rule.
                for (int j = 0; j < resourcesToSpawn.Count; j++)
                {
                    // find a place to start a cave
                    int startPocketX = rand.Next(0, (int)bounds.width) + (int)bounds.xMin;
                    int startPocketY = rand.Next(0, (int)bounds.height) + (int)bounds.yMin;

                    int startX = rand.Next(0, (int)bounds.width) + (int)bounds.xMin;
                    int startY = rand.Next(0, (int)bounds.height) + (int)bounds.yMin;

                    // Rerolls until the point's foreground is not Empty, so the loop ends only
                    // once it hits a solid tile inside the bounds.
                    while (terrain[startY, startX].foreground == TerrainType.Empty)
                    {
                        startX = rand.Next(0, (int)bounds.width) + (int)bounds.xMin;
                        startY = rand.Next(0, (int)bounds.height) + (int)bounds.yMin;
                    }

                    // and a cavern
                    TerrainType type = TerrainType.Dirt;

                    // risk a spot start
                    float odds = (float)rand.NextDouble();
                    // One roll picks the soil: above 0.85 gives Clay, above 0.58 gives Mud,
                    // otherwise Dirt. For example, 0.9 is Clay, 0.7 is Mud and 0.3 stays Dirt.
                    if (odds > resourceBuyCountModifier)
                        type = TerrainType.Clay;
                    else if (odds > 0.58f)
                        type = TerrainType.Mud;

                    // Each patch is a TileRunner of strength 30 and 20 iterations, driven by the
                    // job's Random so its shape follows the seed.
                    Sculpt.TileRunner(startX, startY, 30, 20, type, false, 0, 0, TileState.None, WorldInfoTag.PlanetoidTop, true, true, rand);
                }

                // Second pass: for each bought rule, a random start point is tested against that
                // rule's ranges. A vein is placed only when all three ratios fit; rejected rules
                // place nothing and are not retried.
                for (int j = 0; j < resourcesToSpawn.Count; j++)
                {
                    // find a place to start a cave
                    int startX = rand.Next(0, (int)bounds.width) + (int)bounds.xMin;
                    int startY = rand.Next(0, (int)bounds.height) + (int)bounds.yMin;

                    int endX = rand.Next(0, (int)bounds.width) + (int)bounds.xMin;
                    int endY = rand.Next(0, (int)bounds.height) + (int)bounds.yMin;

                    // but only on solids..
                    while (terrain[endY, endX].foreground == TerrainType.Empty)
                    {
                        endX = rand.Next(0, (int)bounds.width) + (int)bounds.xMin;
                        endY = rand.Next(0, (int)bounds.height) + (int)bounds.yMin;
                    }

                    ResourceRule r = resourcesToSpawn[j];

                    // test that it is in this rule's requested spawn location
                    float planetDepth = planetoid.GetPointDepthRatio(new Vector2(startX, startY));
                    // World depth divides the start row by the full world height, e.g. row 300 in
                    // a world 1200 high gives 0.25.
                    float worldDepth = (float)startY / (float)height;
                    // Height ratio is 1 at the bounds' yMin row and falls toward 0 at yMax, e.g.
                    // yMin 100, height 50 and startY 110 give 1 - 10 / 50 = 0.8.
                    float planetHeight = 1f - (startY - bounds.yMin) / bounds.height;

                    // All bounds are strict, so a value exactly on a range end is rejected, such
                    // as a depth ratio of 0 against a range starting at 0.
                    if (r.planetoidDepthRatio.min < planetDepth && r.planetoidDepthRatio.max > planetDepth &&
                        r.worldDepthRatio.min < worldDepth && r.worldDepthRatio.max > worldDepth &&
                        r.planetoidHeightRatio.min < planetHeight && r.planetoidHeightRatio.max > planetHeight)
                    {
                        // and a cavern
                        int strength = (int)rand.Range(resourcesToSpawn[j].strengthRange.min, resourcesToSpawn[j].strengthRange.max);
                        // Strength and iterations are drawn from the rule's ranges and truncated
                        // to int.
                        int iterations = (int)rand.Range(resourcesToSpawn[j].iterationRange.min, resourcesToSpawn[j].iterationRange.max);

                        TileState state = TileState.None;

                        // Veins starting near the surface, with a depth ratio below 0.1, take the
                        // biome's outer tile state; deeper ones use None.
                        if (planetoid.GetPointDepthRatio(new Vector2(startX, startY)) < 0.1f)
                        {
                            state = Sculpt.getOutterTileState(planetoid.getBiome());
                        }

                        Sculpt.TileRunner(startX, startY, strength, iterations, resourcesToSpawn[j].terrainType, false, 0, 0, state, WorldInfoTag.PlanetoidTop, true, true, rand);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        // Signalled after the try block so a job that throws still releases the latch and
        // GenerateResources does not wait forever.
        latch.Signal();
    }
}
