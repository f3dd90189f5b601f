/*
 * Sculpts a shared tile grid (terrain) and a parallel tag grid (worldInfo) into planetoids,
 * asteroid belts, caves, craters, mounds and pasted outposts. PaintMagnetosphere hands each belt,
 * with its own seed, to a worker thread, or runs it inline when EGame.i is null. It then waits on
 * a latch and records each planetoid's middle point. RunBelt calls the fill, paint, cave and
 * detail steps in a fixed order. Most shaping goes through two random-walk brushes: TileRunner
 * lays material and TileEmpier clears it. All belt workers write the same terrain and worldInfo
 * arrays, and they add to the feature lists under locks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class WorldSculpt {
  /// <summary>
  /// Indexed [y, x] (row, then column) everywhere, and changed in place by every sculpting method.
  /// </summary>
  private Tile[,] terrain;
  /// <summary>
  /// Same [y, x] layout as terrain; each carved or painted cell gets a tag such as Cave, Asteroid
  /// or PlanetoidTop.
  /// </summary>
  private WorldInfoTag[,] worldInfo;
  private int width, height;
  [ThreadStatic]
  private Random random;

  private WorldGenerator worldGenerator;

  /// <summary>
  /// Positions collected while sculpting. Belt workers add to the Top, Inside and Float lists
  /// concurrently, so those adds are locked; Middle is filled on the calling thread after every
  /// belt has finished.
  /// </summary>
  public List<Vector2> planetoidMiddleFeatures = new List<Vector2>();
  public List<Vector2> planetoidTopFeatures = new List<Vector2>();
  public List<Vector2> planetoidInsideFeatures = new List<Vector2>();
  public List<Vector2> planetoidFloatFeatures = new List<Vector2>();

  public WorldSculpt(WorldGenerator worldGenerator, Tile[,] terrain, WorldInfoTag[,] worldInfo, Random random, int worldWidth, int worldHeight) {
    this.worldGenerator = worldGenerator;
    this.random = random;
    this.terrain = terrain;
    this.worldInfo = worldInfo;
    this.width = worldWidth;
    this.height = worldHeight;
  }
  
  /// <summary>
  /// Progress shared by all belt runs: reset by PaintMagnetosphere, raised by 0.005 per finished
  /// belt and capped at 1, so 200 belts reach 1.0.
  /// </summary>
  static float process = 0;
  public void PaintMagnetosphere(Magnetosphere magnetosphere) {
    // One count per belt; Wait below blocks until every RunBelt call has signalled.
    CountDownLatch latch = new CountDownLatch(magnetosphere.Belts.Length);

    process = 0;

    int i = 0;
    foreach(PlanetoidBelt belt in magnetosphere.Belts) {
      // Seeds are drawn in belt order on the calling thread, so each belt's random sequence does
      // not depend on thread scheduling.
      int seed = random.Next();


      Threads worker = ThreadEvents.GetWorker(i++);
      // Without EGame.i the belt runs synchronously here; it still signals, so the latch reaches
      // zero before Wait.
      if(EGame.i != null) {
        ThreadEvents.AddThreadMessage(worker, new ThreadMessage() {
          target = new object[] { belt, seed, magnetosphere, latch },
          callback = RunBelt,
        });
      } else {
        RunBelt(new ThreadMessage() {
          target = new object[] { belt, seed, magnetosphere, latch },
        });
      }
    }
    latch.Wait();

    // Runs only after the latch confirms all belts are done.
    foreach(Planetoid planetoid in magnetosphere.getPlanetoids()) {
        planetoidMiddleFeatures.Add(planetoid.getPolygon().middle);
    }
  }
  
  /// <summary>
  /// Unpacks belt, seed, magnetosphere and latch in the order PaintMagnetosphere packed them. Every
  /// planetoid is filled, ringed and caved first. Then a band is painted across the belt, edges are
  /// detailed after caving, and a line of clumps runs along the belt's bottom.
  /// </summary>
  private void RunBelt(ThreadMessage msg) {
    object[] args = (object[]) msg.target;
    PlanetoidBelt belt = (PlanetoidBelt) args[0];
    int seed = (int) args[1];
    Magnetosphere magnetosphere = (Magnetosphere) args[2];
    CountDownLatch thread = (CountDownLatch) args[3];
    try {
      // Passed to every step below, so belt workers never draw from the shared this.random.
      Random threadRandom = new Random(seed);
      lock(threadRandom) {

        foreach(Planetoid planetoid in belt.getPlanetoids()) {
          FillPlanetoid(planetoid);
          PaintAsteroidBelt(magnetosphere, planetoid.getBelt(), threadRandom);
          CavePlanetoid(planetoid, threadRandom);
        }
        // The band spans the belt's middle half: top 400 and height 200 give y from 450 with
        // height 100, across the full belt width.
        AsteroidBelt(magnetosphere, new Rect(0, belt.top + (belt.height / 4), belt.width, belt.height / 2), threadRandom);
        foreach(Planetoid planetoid in belt.getPlanetoids()) {
          DetailPlanetoid(planetoid, threadRandom);
        }


        PaintAsteroidBelt(magnetosphere, new Vector2(0, (belt.top + belt.height)), new Vector2(belt.width, belt.top + belt.height), threadRandom);
      }
    } catch(Exception ex) {
        Debug.LogError(ex);
    }

    thread.Signal();
    process += 0.005f;

    if(process > 1) {
      process = 1;
    }
  }

  /// <summary>
  /// Scans the polygon's bounding box, clamped to the map with exclusive upper bounds. Each point
  /// inside becomes rock in foreground and background. A negative depth ratio gives the biome's
  /// outer state and a ratio above 0.2 gives the inner state; ratios from 0 to 0.2 keep the
  /// existing state.
  /// </summary>
  public void FillPlanetoid(Planetoid planetoid) {
    Polygon polygon = planetoid.getPolygon();
    int minX = Mathf.Clamp((int)polygon.bounds.x, 0, width - 1);
    int maxX = Mathf.Clamp((int)polygon.bounds.width + (int)polygon.bounds.x, 0, width - 1);
    int minY = Mathf.Clamp((int)polygon.bounds.y, 0, height - 1);
    int maxY = Mathf.Clamp((int)polygon.bounds.height + (int)polygon.bounds.y, 0, height - 1);
    
    for(int x = minX; x < maxX; x++) {
      for(int y = minY; y < maxY; y++) {
        if ( polygon.PointInside(new Vector2(x, y)) ) { 
          float depthRatio = planetoid.GetPointDepthRatio(new Vector2(x, y));

          if(depthRatio < 0) {
            terrain[y, x].state = getOutterTileState(planetoid.getBiome());
          } else if(depthRatio > 0.2f) {
            terrain[y, x].state = getInnerTileState(planetoid.getBiome());
          }
          
          terrain[y, x].foreground = TerrainType.Rock;
          terrain[y, x].background = TerrainType.Rock;
        }
      }
    }
  }

  /// <summary>
  /// Walks each edge in 2-tile steps, starting one tile along the edge normal. Edges with a
  /// negative-y normal and normalDot under 0.5 get an EdgeAsteroid crust 4 tiles against the
  /// normal. Other edges are pushed one more tile along the normal and carved by TileEmpier
  /// (strength 12, 12 passes). A DoFeature record is made at every step.
  /// </summary>
  public void DetailPlanetoid(Planetoid planetoid, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    Polygon polygon = planetoid.getPolygon();
    int featuresIndex = planetoidTopFeatures.Count;

    for(int i = 0; i < polygon.sides; i++) {
      Vector2 start = polygon.verts[i];
      Vector2 end = Vector2.zero;
      Vector2 vertDirection = polygon.normals[i];
      
      // The last edge wraps back to vertex 0.
      if(i + 1 == polygon.sides) {
        end = polygon.verts[0];
      } else {
        end = polygon.verts[i + 1];
      }
      Vector2 direction = end - start;
      float magnitude = direction.magnitude;
      direction.Normalize();

      // For a unit normal this is |normal.x|: 0 when the normal lies along y, 1 when it lies along
      // x.
      float normalDot = Mathf.Abs(Vector2.Dot(vertDirection, Vector2.right));
      
      for(float j = 0; j < magnitude; j += 2) {
        Vector2 currentPoint = direction * j + start;
        currentPoint += vertDirection;
        if(vertDirection.y < 0 && normalDot < 0.5f ) {
          currentPoint -= vertDirection * 5;
          float caveWidth = (normalDot * 2) * 6 + 6;
          float c = (float) beltRandom.NextDouble();
          EdgeAsteroid(normalDot, (int) currentPoint.x, (int) currentPoint.y, WorldInfoTag.PlanetoidTop, planetoid.getBiome(), beltRandom);
        } else {
          currentPoint = currentPoint + vertDirection;
          TileEmpier((int)currentPoint.x, (int)currentPoint.y, 2 * 6, 12, 0, 0, true, true, beltRandom);
        }

        // Interior edges are "top" when the index passes half the side count: with 8 sides, edges
        // 5 and 6 qualify, while edges 0 and 7 never do.
        if(i > 0 && i < polygon.sides -1) {
          DoFeature(i > (polygon.sides / 2), i, planetoid, currentPoint);
        } else {
          DoFeature(false, i, planetoid, currentPoint);
        }
      }
    }
  }

  /// <summary>
  /// Maps a biome to its surface state; any other biome gives None.
  /// </summary>
  public TileState getOutterTileState(Biome biome) {
    switch(biome) {
      case Biome.ProtoLife: return TileState.Coral;
      case Biome.Comet: return TileState.Snow;
      default: return TileState.None;
    }
  }

  public TileState getInnerTileState(Biome biome) {
    switch(biome) {
      case Biome.ProtoLife: return TileState.Barnacle;
      case Biome.Comet: return TileState.Ice;
      default: return TileState.None;
    }
  }

  /// <summary>
  /// Adds start to the top list only when top is set. It always adds the inner and deep polygons'
  /// vertex at sideIndex, so those polygons need at least sideIndex+1 vertices. It is called once
  /// per 2-tile step, so the same pair repeats about magnitude/2 times per edge.
  /// </summary>
  private void DoFeature(bool top, int sideIndex, Planetoid planetoid, Vector2 start) {
    if(top) {
        lock(planetoidTopFeatures) {
          planetoidTopFeatures.Add(start);
        }
      }


    lock(planetoidInsideFeatures) {
      planetoidInsideFeatures.Add(planetoid.getInner().verts[sideIndex]);
      planetoidInsideFeatures.Add(planetoid.getDeep().verts[sideIndex]);
    }
  }


  /// <summary>
  /// Computes the outpost's footprint without writing any tiles. The rectangle's top is
  /// startPosition.y minus the outpost height, plus depthOffset: y 300, height 40 and offset 5 give
  /// a top of 265.
  /// </summary>
  public Rect CalcOutpost(OutpostData outpostData, Vector2 startPosition) {
    OverworldGenerator owg = worldGenerator as OverworldGenerator;
    EdgeDynamicWorld outpostWorld = owg.outpostWorlds[outpostData.guid];
    
    startPosition.y -= outpostWorld.height;
    startPosition.y += outpostData.depthOffset;
    return new Rect(startPosition.x, startPosition.y, outpostWorld.width, outpostWorld.height);
  }

  /// <summary>
  /// Pastes outpost tiles with their top-left at startPosition. Cells whose foreground is
  /// TileUnaffected are not copied; their map coordinates go into tilesUnaffected instead. A
  /// TileUnaffected background is first set to Empty inside the outpost's own terrain array.
  /// Placeables are then inserted, offset by startPosition.
  /// </summary>
  public Rect DoOutpost(EdgeDynamicWorld outpostWorld, Vector2 startPosition, ref List<Point> tilesUnaffected) {
    Tile[,] outpostTerrain = outpostWorld.getTerrain();
    for(int i = 0; i < outpostWorld.width; i++) {
      for(int j = 0; j < outpostWorld.height; j++) {
        if(outpostTerrain[j, i].foreground == TerrainType.TileUnaffected) {
          tilesUnaffected.Add(new Point(i + (int)startPosition.x, j + (int)startPosition.y));
          continue;
        }
        if(outpostTerrain[j, i].background == TerrainType.TileUnaffected) {
          outpostTerrain[j, i].background = TerrainType.Empty;
        }

        terrain[j + (int)startPosition.y, i + (int)startPosition.x] = outpostTerrain[j, i];
      }
    }

    for(int i = 0; i < outpostWorld.width; i++) {
      for(int j = 0; j < outpostWorld.height; j++) {
        // Every outpost cell is probed; each non-null result goes to InsertPlaceable with
        // startPosition as the offset.
        Placeable placeable = outpostWorld.placeableLayer.GetPlaceableHome(new Point(i, j));
        if(placeable != null) {
          worldGenerator.InsertPlaceable(placeable, startPosition);
        }
      }
    }
    return new Rect(startPosition.x, startPosition.y, outpostWorld.width, outpostWorld.height);
  }

  /// <summary>
  /// Three scorched-rock runners at y-2, y-3 and y build the rim. Four foreground-only empier
  /// passes at y, y-2, y-6 and y-8 hollow the bowl. A width-3 cave then runs 80 steps along +y from
  /// 10 tiles below the point.
  /// </summary>
  public void CreateCrater(Vector2 point, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    TileRunner((int)point.x, (int)point.y - 2, 40, 22, TerrainType.Rock, true, 0, 1, TileState.Scorched, WorldInfoTag.Cave, true, false, beltRandom);
    TileRunner((int)point.x, (int)point.y - 3, 40, 22, TerrainType.Rock, true, 0, 1, TileState.Scorched, WorldInfoTag.Cave, true, false, beltRandom);
    TileRunner((int)point.x, (int)point.y, 30, 20, TerrainType.Rock, true, 0, 1, TileState.Scorched, WorldInfoTag.Cave, true, false, beltRandom);
    TileEmpier((int)point.x, (int)point.y - 2, 20, 10, 0, 1, true, false, beltRandom);
    TileEmpier((int)point.x, (int)point.y - 6, 30, 20, 0, 1, true, false, beltRandom);
    TileEmpier((int)point.x, (int)point.y - 8, 40, 20, 0, 1, true, false, beltRandom);
    TileEmpier((int)point.x, (int)point.y , 10, 10, 0, 1, true, false, beltRandom);
    CaveRunner(point + new Vector2(0,10), new Vector2(0,1), 80, 3, beltRandom);
  }

  /// <summary>
  /// Grows a dirt mound from a random walk: width starts at 80–119 and height at 40–54. Each step,
  /// width drops by 0–3 and height by 1, and a jittered disc about 0.4×width across fills cells
  /// whose foreground is 0. The loop stops when either reaches 0, so it runs at most height steps.
  /// Three caves then start from (i, j).
  /// </summary>
  public void Mountinater(int i, int j, Random beltRandom) {
    double width = beltRandom.Next(80, 120);
    float height = beltRandom.Next(40, 55);

    Vector2 point;
    point.x = i;
    point.y = j + height / 2;
    Vector2 speed;
    speed.x = beltRandom.Next(-10, 11) * .1f;
    // Next(-20, -10) returns -20..-11, so the starting y speed is -2.0..-1.1; the clamps below
    // later hold it in [-1.5, -0.5], so the centre always moves toward negative y.
    speed.y = beltRandom.Next(-20, -10) * .1f;

    while(width > 0 && height > 0) {
      width -= (beltRandom.Next(4));
      height -= 1;

      int d = (int)(point.x - width * 0.5);
      int e = (int)(point.x + width * 0.5);
      int f = (int)(point.y - width * 0.5);
      int g = (int)(point.y + width * 0.5);

      if(d < 0) {
        d = 0;
      }

      if(e > this.width -1) {
        e = this.width - 1;
      }

      if(f < 0) {
        f = 0;
      }

      if(g > this.height - 1) {
        g = this.height - 1;
      }

      // The disc radius is jittered each step by a factor from 0.80 to 1.19.
      double width2 = width * beltRandom.Next(80, 120) * 0.01;

      for(int h = d; h < e; h++) {
        for(int k = f; k < g; k++) {
          float sqrt1 = Mathf.Abs(h - point.x);
          float sqrt2 = Mathf.Abs(k - point.y);
          double sqrt3 = Mathf.Sqrt( (sqrt1 * sqrt1) + (sqrt2 * sqrt2));
          if(sqrt3 < width2 * 0.4 && terrain[k, h].foreground == 0) {
            terrain[k, h].foreground = TerrainType.Dirt;
            terrain[k, h].background = TerrainType.Dirt;
          }
        }
      }
      point += speed;
      speed.x += beltRandom.Next(-10, 11) * .05f;
      speed.y += beltRandom.Next(-10, 11) * .05f;

      if(speed.x > 0.5) {
        speed.x = 0.5f;
      }

      if(speed.x < -0.5f) {
        speed.x = -0.5f;
      }

      if(speed.y > -0.5f) {
        speed.y = -0.5f;
      }

      if(speed.y < -1.5f) {
        speed.y = -1.5f;
      }
    }
    // One straight +y shaft (10 steps, width 20) and two shorter shafts (width 8) whose starting
    // directions come from RandomExtensions.Direction scaled by 5.
    CaveRunner(new Vector2(i, j), new Vector2(0, 1), 10, 20, beltRandom); 
    CaveRunner(new Vector2(i, j), RandomExtensions.Direction(beltRandom) * 5, 10, 8, beltRandom); 
    CaveRunner(new Vector2(i, j), RandomExtensions.Direction(beltRandom) * 5, 10, 8, beltRandom); 


  }

  /// <summary>
  /// Clears a 20×20 room covering rows y-20..y-1, framed in StructureRock. The frame's bottom row
  /// is point.y, which is where the farmerAntHome placeable goes.
  /// </summary>
  private void CreateUpgrade(Vector2 point) {
    ClearSquare((int) point.x, (int) point.y - 20, 20,20, TerrainType.StructureRock, TerrainType.StructureRock);
    Point position = new Point();
    position.x = (int)point.x;
    position.y = (int)point.y;
    
    worldGenerator.AddPlaceable(
      EnvironmentalAssets.i.Of(WorldAssetReferences.farmerAntHome),
      position, true
      );
  }
  
  /// <summary>
  /// Three rock runners offset by -2, 0 and +2 in x form a lip tagged PlanetoidTop. Two shafts
  /// follow: (0,4) for 100 steps and (1,0) for 20. No Random is passed, so these draw from
  /// this.random.
  /// </summary>
  private void CaveEntry(Vector2 point) {
    TileRunner( (int)point.x + 2, (int)point.y, 30, 20, TerrainType.Rock, true, 0, 0, TileState.None, WorldInfoTag.PlanetoidTop);
    TileRunner( (int)point.x, (int)point.y, 30, 20, TerrainType.Rock, true, 0, 0, TileState.None, WorldInfoTag.PlanetoidTop);
    TileRunner( (int)point.x - 2, (int)point.y, 30, 20, TerrainType.Rock, true, 0, 0, TileState.None, WorldInfoTag.PlanetoidTop);
    CaveRunner(point, new Vector2(0,4), 100, 3);
    CaveRunner(point, new Vector2(1,0), 20, 3);
  }

  /// <summary>
  /// Works on a polygon built from the planetoid's outline and extruded by -120. From a random
  /// point on each edge it runs one cave along that edge's normal, lasting depth/3 to depth-1 steps
  /// with width 2–4. Planetoids deeper than 150 also get a cave from the middle; its zero direction
  /// only takes shape through CaveRunner's random drift.
  /// </summary>
  public void CavePlanetoid(Planetoid planetoid, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    Polygon polygon = new Polygon(planetoid.getPolygon());
    polygon.Extrude(-120);
    for(int i = 0; i < polygon.sides; i++) {
      Vector2 start = polygon.verts[i];
      Vector2 end = Vector2.zero;
      Vector2 vertDirection = polygon.normals[i];
      if(i + 1 == polygon.sides) {
        end = polygon.verts[0];
      } else {
        end = polygon.verts[i + 1];
      }
      Vector2 direction = end - start;
      float magnitude = direction.magnitude;
      direction.Normalize();

      float moveMagnitued = (float)beltRandom.NextDouble() * magnitude;
      Vector2 pos = start + direction * moveMagnitued;

      CaveRunner(pos, vertDirection, beltRandom.Next((int)planetoid.getDepth() / 3, (int)planetoid.getDepth()), RandomExtensions.Range(beltRandom, 2f, 4f), beltRandom);
    }

    if(planetoid.getDepth() > 150) {
      CaveRunner(polygon.middle, Vector2.zero, 100, 2, beltRandom);
    }
  }

  /// <summary>
  /// Paints a random polygon built inside bounds, then records as float features the vertices that
  /// hit no planetoid or lie at negative depth in that planetoid's belt.
  /// </summary>
  public void AsteroidBelt(Magnetosphere magnetosphere, Rect bounds, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    Polygon polygon = new Polygon(100, bounds, beltRandom, 0.5, 0.93, 5, 10);


    PaintAsteroidBelt(magnetosphere, polygon, beltRandom);

    for(int i = 0; i < polygon.sides; i++) {
      Planetoid planetoid = magnetosphere.getPlanetoid((int)polygon.verts[i].x, (int)polygon.verts[i].y);
      if(planetoid == null || planetoid.getBelt().GetPointDepth(polygon.verts[i]) < 0) {
        lock(planetoidFloatFeatures) {
          planetoidFloatFeatures.Add(polygon.verts[i]);
        }
      }
    }
  }

  /// <summary>
  /// Walks each edge in 2-tile steps, one tile against the normal. It skips points inside a
  /// different planetoid's belt polygon. About 7.5% of steps (NextDouble &gt; 0.925) lay a
  /// background-only dirt clump tagged Asteroid. A second clump, foreground and background, goes up
  /// to 10 tiles along the normal and takes the planetoid's outer state, or None when there is no
  /// planetoid.
  /// </summary>
  public void PaintAsteroidBelt(Magnetosphere magnetosphere, Polygon polygon, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }
    for(int i = 0; i < polygon.sides; i++) {
      Vector2 start = polygon.verts[i];
      Vector2 end = Vector2.zero;
      Vector2 vertDirection = polygon.normals[i];
      if(i + 1 == polygon.sides) {
        end = polygon.verts[0];
      } else {
        end = polygon.verts[i + 1];
      }

      Vector2 direction = end - start;
      float magnitude = direction.magnitude;
      direction.Normalize();

      for(float j = 0; j < magnitude; j += 2) {
        Vector2 currentPoint = direction * j + start;
        currentPoint -= vertDirection;
        

        Planetoid planetoid = magnetosphere.getPlanetoid((int)currentPoint.x, (int)currentPoint.y);
        if(planetoid != null && planetoid.getBelt() != polygon && planetoid.getBelt().PointInside(currentPoint)) {
          continue;
        }

        if(beltRandom.NextDouble() > 0.925) {
          TileRunner((int)currentPoint.x, (int)currentPoint.y, beltRandom.NextDouble() * 20 + 5, 15, TerrainType.Dirt, true, 0, 0, TileState.None, WorldInfoTag.Asteroid, false, true, beltRandom);
          Vector2 outterPoints = currentPoint + vertDirection * (float)(beltRandom.NextDouble() * 10);
          TileState outterState = planetoid != null ? getOutterTileState(planetoid.getBiome()) : TileState.None;
          TileRunner((int)outterPoints.x, (int)outterPoints.y, beltRandom.NextDouble() * 10 + 10, 15, TerrainType.Dirt, true, 0, 0, outterState, WorldInfoTag.Asteroid, true, true, beltRandom);
        }
      }
    }
  }

  /// <summary>
  /// The line version fixes the normal at (0,-1), so sampled points sit one tile toward +y and
  /// second clumps move up to 10 tiles toward -y. Unlike the polygon version it skips points with
  /// no planetoid as well as points inside any belt. Its second clump is larger: strength 30–60
  /// over 50 passes.
  /// </summary>
  public void PaintAsteroidBelt(Magnetosphere magnetosphere, Vector2 start, Vector2 end, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    Vector2 direction = end - start;
    float magnitude = direction.magnitude;
    Vector2 vertDirection = new Vector2(0, -1);
    direction.Normalize();

    for(float j = 0; j < magnitude; j += 2) {
      Vector2 currentPoint = direction * j + start;
      currentPoint -= vertDirection;

      Planetoid planetoid = magnetosphere.getPlanetoid((int)currentPoint.x, (int)currentPoint.y);
      if(planetoid != null && planetoid.getBelt().PointInside(currentPoint)) {
        continue;
      }

      if(planetoid == null) {
        
        continue;
      }

      if(beltRandom.NextDouble() > 0.925) {
         TileRunner((int)currentPoint.x, (int)currentPoint.y, beltRandom.NextDouble() * 20 + 5, 15, TerrainType.Dirt, true, 0, 0, TileState.None, WorldInfoTag.Asteroid, false, true, beltRandom);
        Vector2 outterPoints = currentPoint + vertDirection * (float)(beltRandom.NextDouble() * 10);
        TileRunner((int)outterPoints.x, (int)outterPoints.y, beltRandom.NextDouble() * 30 + 30, 50, TerrainType.Dirt, true, 0, 0, getOutterTileState(planetoid.getBiome()), WorldInfoTag.Asteroid, true, true, beltRandom);
      }
    }
  }

  /// <summary>
  /// Returns without changing anything if the square runs past the right or bottom edge. Otherwise
  /// it empties the foreground, sets the background, then draws a one-tile frame outside the
  /// square. Indices _x-1, _y-1, _x+width and _y+height are written, so all of them must be inside
  /// the map.
  /// </summary>
  public void ClearSquare(int _x, int _y, int width, int height, TerrainType frame, TerrainType background) {
    if(width + _x > this.width) {
      return;
    }

    if(height + _y > this.height) {
      return;
    }

    for(int x = _x; x < _x + width; x++) {
      for(int y = _y; y < _y + height; y++) {
        terrain[y, x].foreground = TerrainType.Empty;
        terrain[y, x].background = background;
      }
    }

    for(int x = _x - 1; x < _x + width + 1; x++) {
      terrain[_y - 1, x].foreground = frame;
      terrain[_y + height, x].foreground = frame;
      terrain[_y - 1, x].background = background;
      terrain[_y + height, x].background = background;
    }

    for(int y = _y - 1; y < _y + height + 1; y++) {
      terrain[y, _x - 1].foreground = frame;
      terrain[y, _x + width].foreground = frame;
      terrain[y, _x - 1].background = background;
      terrain[y, _x + width].background = background;
    }
  }

  /// <summary>
  /// Steps a brush along position for up to power steps. Each step, every non-empty cell in a
  /// width-sized box has its state reset and gets a small TileEmpier (3×3, foreground only). The
  /// walk stops early when the centre tile's background is 0. Direction drifts randomly and is
  /// clamped to length width; width drifts by ±1 and resets to 2 if it falls below 1.
  /// </summary>
  public void CaveRunner(Vector2 position, Vector2 direction, int power, float width, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    while(power != 0) {
      float widthHalf = width / 2;
      if(terrain[(int)position.y, (int)position.x].background == 0) {
        return;
      }
      for(int x = (int)(position.x - widthHalf); x < position.x + widthHalf; x++) {
        for(int y = (int)(position.y - widthHalf); y < position.y + widthHalf; y++) {
          Point tilePosition = new Point(x, y);

          // Box cells off the map fold onto the border row or column.
          tilePosition.x = Mathf.Clamp(tilePosition.x, 0, this.width - 1);
          tilePosition.y = Mathf.Clamp(tilePosition.y, 0, height - 1);
          Tile tile = terrain[tilePosition.y, tilePosition.x];


          if(tile.foreground == 0  && tile.background == 0) {
            continue;
          }

          float distance = Mathz.DistanceFromRay(position, direction, new Vector2(tilePosition.x, tilePosition.y)) / width;
          
          terrain[tilePosition.y, tilePosition.x].state = TileState.None;
          
          TileEmpier(tilePosition.x, tilePosition.y, 3, 3, 0, 0, true, false, beltRandom);
        }
      }
      position += direction;
      direction += new Vector2(RandomExtensions.Range(beltRandom, -1f, 1f), RandomExtensions.Range(beltRandom, -0.5f, 0.5f));
      direction = Vector2.ClampMagnitude(direction, width);
      width += RandomExtensions.Range(beltRandom, -1f, 1f);
      power--;

      if(width < 1) {
        width = 2;
      }
    }
  }

  /// <summary>
  /// Clears tiles with a random-walk brush for exactly iterations passes, unless it stops early.
  /// The box half-size shrinks linearly: strength 12 over 12 passes gives boxes 12, 11, …, 1. The
  /// clearing test uses a diamond of radius strength/2 with ±15% jitter. Cleared cells are tagged
  /// Cave. A nonzero speedX or speedY overrides the random start speed; only x keeps drifting, held
  /// within ±1.
  /// </summary>
  public void TileEmpier(int i, int j, double strength, int iterations, float speedX, float speedY, bool foreground = true, bool background = false, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    double d1 = strength;
    float f1 = iterations;
    
    Vector2 point = new Vector2(i, j);
    Vector2 speed = new Vector2(beltRandom.Next(-10, 11) * .1f, beltRandom.Next(-10, 11) * .1f);

    if(speedX != 0) {
      speed.x = speedX;
    }
    if(speedY != 0) {
      speed.y = speedY;
    }
    
    while(d1 > 0.0D && f1 > 0) {
      // Once the brush is above row 0, f1 becomes 0, d1 becomes 0 and the pass clears nothing,
      // which ends the walk.
      if(point.y < 0 && f1 > 0) {
        f1 = 0;
      }
      d1 = strength * (f1 / iterations);
      f1--;

      
      
      int j1 = (int)(point.x - d1 * 0.5);
      int k1 = (int)(point.x + d1 * 0.5);
      int l1 = (int)(point.y - d1 * 0.5);
      int i2 = (int)(point.y + d1 * 0.5);
      
      // Upper bounds may equal width or height because the loops below exclude them.
      j1 = Mathf.Clamp(j1, 0, width);
      k1 = Mathf.Clamp(k1, 0, width);
      l1 = Mathf.Clamp(l1, 0, height);
      i2 = Mathf.Clamp(i2, 0, height);

      for(int j2 = j1; j2 < k1; j2++) {
        for(int k2 = l1; k2 < i2; k2++) {
          double d2 = System.Math.Abs(j2 - point.x);
          double d3 = System.Math.Abs(k2 - point.y);
          double d4 = strength * 0.5 * (1 + beltRandom.Next(-10, 11) * .015);
          
          if(d2 + d3 < d4) {
            if(foreground) {
              terrain[k2, j2].foreground = TerrainType.Empty;
            }
            if(background) {
              terrain[k2, j2].background = TerrainType.Empty;
            }
            worldInfo[k2, j2] = WorldInfoTag.Cave;
          }
        }
      }
      point += speed;
      speed.x += beltRandom.Next(-10, 11) * .05f;
      if(speed.x > 1) {
        speed.x = 1;
      }
      if(speed.x < -1) {
        speed.x = -1;
      }
    }
  }

  /// <summary>
  /// Material is Clay above 0.85 (15%), Mud above 0.65 (20%), Rock above 0.55 (10%) and Dirt
  /// otherwise. Comet gives strength 8 over 22 passes, other biomes 10 over 10. ProtoLife gives
  /// strength 12, with passes rising from 6 at edgeAngle 0 to 18 at edgeAngle 1.
  /// </summary>
  public void EdgeAsteroid(float edgeAngle, int x, int y, WorldInfoTag worldInfoTag, Biome biome, Random beltRandom = null) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    TerrainType au = TerrainType.Dirt;
    float c = (float) beltRandom.NextDouble();
    if(c > 0.85f) {
      au = TerrainType.Clay;
    } else if(c > 0.65f) {
      au = TerrainType.Mud;
    } else if(c > 0.55f) {
      au = TerrainType.Rock;
    }

    int i = 10;
    int j = 10;

    switch(biome) {
      case Biome.ProtoLife:
        i = 12;
        j = (int)(edgeAngle * 2 * 6 + 6);
        break;
      case Biome.Comet:
        i = 8;
        j = 22;
        break;
      default:
      case Biome.Dirtball:
        i = 10;
        j = 10;
        break;
    }

    TileRunner(x, y, i, j, au, true, 0, 0, getOutterTileState(biome), worldInfoTag, true, true, beltRandom);
  }

  /// <summary>
  /// Uses the same shrinking walk as TileEmpier but paints type instead of clearing. Cells whose
  /// foreground or background is at or above StructureDirt in the enum order are never touched.
  /// With addTiles false, only non-empty layers are overwritten. A foreground write also sets the
  /// state and the worldInfo tag.
  /// </summary>
  public void TileRunner(int i, int j, double strength, int iterations, TerrainType type, bool addTiles, float speedX, float speedY, TileState tileState = TileState.None, WorldInfoTag depth = WorldInfoTag.PlanetoidTop, bool foreground = true, bool background = true, Random beltRandom = null, bool ignoreStructure = false) {
    if(beltRandom == null) {
      beltRandom = this.random;
    }

    double d1 = strength;
    float f1 = iterations;

    Vector2 point = new Vector2(i, j);
    Vector2 speed = new Vector2(beltRandom.Next(-10, 11) * .1f, beltRandom.Next(-10, 11) * .1f);
    if(speedX != 0) {
      speed.x = speedX;
    }
    if(speedY != 0) {
      speed.y = speedY;
    }

    while(d1 > 0.0D && f1 > 0) {
      if(point.y < 0 && f1 > 0) {
        f1 = 0;
      }
      d1 = strength * (f1 / iterations);
      f1--;

      
      
      int j1 = (int)(point.x - d1 * 0.5);
      int k1 = (int)(point.x + d1 * 0.5);
      int l1 = (int)(point.y - d1 * 0.5);
      int i2 = (int)(point.y + d1 * 0.5);
      
      j1 = Mathf.Clamp(j1, 0, width);
      k1 = Mathf.Clamp(k1, 0, width);
      l1 = Mathf.Clamp(l1, 0, height);
      i2 = Mathf.Clamp(i2, 0, height);

      for(int j2 = j1; j2 < k1; j2++) {
        for(int k2 = l1; k2 < i2; k2++) {
          double d2 = System.Math.Abs(j2 - point.x);
          double d3 = System.Math.Abs(k2 - point.y);
          double d4 = strength * 0.5 * (1 + beltRandom.Next(-10, 11) * .015);
          
          if(terrain[k2, j2].foreground >= TerrainType.StructureDirt) {
            continue;
          } 
          if(terrain[k2, j2].background >= TerrainType.StructureDirt) {
            continue; 
          }

          if(d2 + d3 < d4) {
            if(addTiles || terrain[k2, j2].foreground != TerrainType.Empty) {
              if(foreground) {
                terrain[k2, j2].foreground = type;
                terrain[k2, j2].state = tileState;
                worldInfo[k2, j2] = depth;
              }
            }
          }
          // The background is tested on its own, so it can be painted even where the foreground
          // was not.
          if(d2 + d3 < d4) {
            if(addTiles || terrain[k2, j2].background != TerrainType.Empty) {
              if(background) {
                terrain[k2, j2].background = type;
              }

            }
          }
        }
      }
      // Only x speed drifts; y speed stays fixed for the whole walk.
      point += speed;
      speed.x += beltRandom.Next(-10, 11) * .05f;
      if(speed.x > 1) {
        speed.x = 1;
      }
      if(speed.x < -1) {
        speed.x = -1;
      }
    }
  }
}
