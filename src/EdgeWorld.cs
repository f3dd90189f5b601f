/*
 * A tile-based world that keeps a terrain grid indexed [y, x] alongside per-tile foreground,
 * background and state arrays and a grid of TileInfo flags. onLoad copies an EdgeWorldSettings
 * under refreshLock, allocates any missing arrays, and then calls refreshTileData, which builds
 * the EdgeMap and the collision map from those arrays. draw does nothing until that map exists;
 * after that it dispatches work by camera name. The tile setters write the terrain directly when
 * batched or when no map exists, and otherwise go through the map. The placeable queries scan a
 * rectangle and consult placeableLayer only on tiles that carry the Placeable flag.
 */
using System;
using UnityEngine;

public class EdgeWorld : World, ITerrain
{
    public EdgeMap map;

    /// <summary>
    /// Indexed [y, x] like every other grid here; refreshTileData and SetTilesDirty expect it to be
    /// height by width.
    /// </summary>
    private Tile[,] terrain;
    public ushort[,] foregroundData;
    public ushort[,] backgroundData;
    public ushort[,] stateData;
    /// <summary>
    /// Bit flags per tile. Placeable marks the tiles where placeableLayer holds an object, and
    /// every area query checks this flag before looking one up.
    /// </summary>
    public TileInfo[,] tileInfo;

    public string tilesetSheet;
    public PlaceableLayer placeableLayer;
    public Lighting nLighting;
    public BiomeMapping biomeMapping;
    public TangibleDatabase database;
    /// <summary>
    /// lastStart and lastEnd record the start and range arguments of the most recent draw call.
    /// </summary>
    private Point lastStart;
    private Point lastEnd;
    /// <summary>
    /// Guards both onLoad and refreshTileData. C# locks are reentrant, so onLoad can call
    /// refreshTileData while it already holds this lock.
    /// </summary>
    private object refreshLock = new object();

    public EdgeWorld(string name, int tileSize, TangibleDatabase database)
    {
        this.name = name;
        this.database = database;
        PostSetup();
    }

    public void SetTerrain(Tile[,] terrain)
    {
        this.terrain = terrain;
    }

    public Tile[,] getTerrain()
    {
        return terrain;
    }

    public virtual Biome GetBiome(int x, int y)
    {
        return biomeMapping.GetBiome(x, y);
    }

    public virtual void PostSetup()
    {
        // placeableLayer is sized with whatever width and height hold at construction;
        // refreshTileData later copies the loaded dimensions onto it.
        placeableLayer = new PlaceableLayer(width, height);
        biomeMapping = new BiomeMapping();
    }

    public virtual bool AllowFormation(int x, int y)
    {
        return false;
    }

    public override void onLoad(ThreadMessage msg)
    {
        lock (refreshLock)
        {
            // msg.target must be an EdgeWorldSettings, or this cast throws.
            EdgeWorldSettings setting = (EdgeWorldSettings)msg.target;
            this.name = setting.name;
            gravity = setting.gravity;
            terrain = setting.terrain;

            tilesetSheet = setting.tilesetSheet;

            // Dimensions must be set before the arrays below are allocated, because they size the
            // new arrays.
            height = setting.height;
            width = setting.width;

            // An existing tileInfo array is reused on a later load, so flags set before the reload
            // are kept.
            if (tileInfo == null)
                tileInfo = new TileInfo[height, width];

            Debug.Log("EdgeWorld7");
            if (setting.foregroundData == null)
                foregroundData = new ushort[height, width];
            else
                foregroundData = setting.foregroundData;

            Debug.Log("EdgeWorld8");
            if (setting.backgroundData == null)
                backgroundData = new ushort[height, width];
            else
                backgroundData = setting.backgroundData;

            Debug.Log("EdgeWorld9");
            if (setting.stateData == null)
                stateData = new ushort[height, width];
            else
                stateData = setting.stateData;

            // Don't create lighting for the server.
            if (EGame.i != null)
            {
                Debug.Log("EdgeWorld10");
                nLighting = new Lighting();
            }

            Debug.Log("EdgeWorld11");
            // Runs only after all three data arrays and terrain are assigned, because EdgeMap is
            // built from them.
            refreshTileData();

            Debug.Log("EdgeWorld12");
            // Subclass hook; the map and collision map already exist when it runs.
            OnPreLoaded(setting);

            if (EGame.i != null)
                placeableLayer.ready();

            // The load notification fires last and still inside the lock, after the world is fully
            // built.
            if (worldLoaded != null)
                worldLoaded(this, true);
        }
    }

    public virtual void OnPreLoaded(EdgeWorldSettings settings)
    {
    }

    public void refreshTileData(bool readyPlaceables = true)
    {
        lock (refreshLock)
        {
            // worked and y are never changed, so the catch below always logs them as 0.
            int worked = 0;
            int y = 0;
            try
            {
                // The map is rebuilt from the current arrays on each call, replacing any earlier
                // one.
                map = new EdgeMap(biomeMapping, tilesetSheet, 32, this, terrain, foregroundData, backgroundData, stateData, width, height);

                OnFormationsReady();
                // Flags every tile as dirty after the rebuild.
                SetTilesDirty();

                placeableLayer.width = width;
                placeableLayer.height = height;

                // Don't create a CollisionMap if the game hasn't been setup yet.
                if (EGame.i == null)
                {
                    collisionMap = new NoCollisionMap();
                }
                else
                {
                    collisionMap = new CollisionMap(gc.system.scale, terrain, width, height, CollisionMap.defaultTileDef);
                }
            }
            catch (Exception e)
            {
                // The exception is logged with the dimensions and swallowed, so onLoad continues
                // even if the map or collision map failed to build.
                Debug.Log(worked + ", " + y + ", " + width + ", " + height + ", " + e);
            }
        }
    }

    public void SetTilesDirty()
    {
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Throws if terrain is null or smaller than height by width; inside
                // refreshTileData that exception is caught.
                terrain[y, x].dirty = true;
            }
        }
    }

    public virtual void OnFormationsReady()
    {

    }

    public virtual void OnProcessFormation(int x, int y, int tileIndex)
    {
    }

    public virtual void SetTileState(int x, int y, TileState tileState)
    {
        map.setTileState(x, y, tileState);
    }

    #region placeables

    public Placeable GetPlaceable(int x, int y)
    {
        return placeableLayer.GetPlaceable(new Point(x, y));
    }

    /// <summary>
    /// Fills placeables column by column, with one entry for each tile flagged Placeable. It
    /// returns early once the array is full, and otherwise null-terminates the array. Example: a
    /// length-4 array with 2 hits gets entries 0 and 1 plus null at index 2, and the method returns
    /// 2.
    /// </summary>
    public int GetPlaceablesInArea(int x, int y, int width, int height, ref Placeable[] placeables)
    {
        int found = 0;
        // Clearing slot 0 first means an empty result still reads as null-terminated, but a
        // zero-length array throws here.
        placeables[0] = null;
        for (int xx = x; xx < width + x; xx++)
        {
            for (int yy = y; yy < height + y; yy++)
            {
                // Tiles outside the world return TileInfo.None from GetTileInfo, so a rectangle
                // may overhang the edges safely.
                if ((GetTileInfo(xx, yy) & TileInfo.Placeable) != TileInfo.Placeable)
                    continue;

                placeables[found++] = placeableLayer.GetPlaceable(new Point(xx, yy));
                if (found == placeables.Length)
                    return found;
            }
        }
        if (found < placeables.Length)
            placeables[found] = null;
        
        return found;
    }

    /// <summary>
    /// Same scan and termination rules as GetPlaceablesInArea, but keeps only placeables whose
    /// data.guid equals guid by string equality.
    /// </summary>
    public int GetPlaceablesInAreaWithGUID(int x, int y, int width, int height, string guid, ref Placeable[] placeables)
    {
        int found = 0;
        placeables[0] = null;
        for (int xx = x; xx < width + x; xx++)
        {
            for (int yy = y; yy < height + y; yy++)
            {
                if ((GetTileInfo(xx, yy) & TileInfo.Placeable) != TileInfo.Placeable)
                    continue;

                Placeable placeable = placeableLayer.GetPlaceable(new Point(xx, yy));
                if (placeable.data.guid == guid)
                {
                    placeables[found++] = placeable;
                    if (found == placeables.Length)
                        return found;
                }
            }
        }
        if (found < placeables.Length)
            placeables[found] = null;
        
        return found;
    }

    /// <summary>
    /// Counts matching flagged tiles instead of collecting them, so no output array is needed.
    /// </summary>
    public int GetPlaceablesInAreaWithNameCount(int x, int y, int width, int height, string nameTag)
    {
        int found = 0;
        for (int xx = x; xx < width + x; xx++)
        {
            for (int yy = y; yy < height + y; yy++)
            {
                if ((GetTileInfo(xx, yy) & TileInfo.Placeable) != TileInfo.Placeable)
                    continue;

                Placeable placeable = placeableLayer.GetPlaceable(new Point(xx, yy));
                if (placeable.NameTag == nameTag)
                    found++;
            }
        }
        return found;
    }

    /// <summary>
    /// Invokes placeableStep once for each Placeable-flagged tile in the rectangle, in the same
    /// column-by-column order.
    /// </summary>
    public void GetPlaceablesInAreaStep(int x, int y, int width, int height, OnStepPlaceable placeableStep)
    {
        for (int xx = x; xx < width + x; xx++)
        {
            for (int yy = y; yy < height + y; yy++)
            {
                if ((GetTileInfo(xx, yy) & TileInfo.Placeable) != TileInfo.Placeable)
                    continue;

                Placeable placeable = placeableLayer.GetPlaceable(new Point(xx, yy));
                placeableStep(placeable);
            }
        }
    }

    /// <summary>
    /// Sets Hidden on each placeable in the rectangle whose NameTag matches; others are left
    /// untouched.
    /// </summary>
    public void HidePlaceablesInAreaWithName(int x, int y, int width, int height, string nameTag, bool hidden)
    {
        for (int xx = x; xx < width + x; xx++)
        {
            for (int yy = y; yy < height + y; yy++)
            {
                if ((GetTileInfo(xx, yy) & TileInfo.Placeable) != TileInfo.Placeable)
                    continue;

                Placeable placeable = placeableLayer.GetPlaceable(new Point(xx, yy));
                if (placeable.NameTag == nameTag)
                    placeable.Hidden = hidden;
            }
        }
    }

    #endregion

    public override void update()
    {
        // Each subsystem is null-checked, so update is safe to call before the particle managers
        // or placeable layer exist.
        if (underParticleManager != null)
            underParticleManager.Update();

        if (overParticleManager != null)
            overParticleManager.Update();

        if (placeableLayer != null)
            placeableLayer.update();
        
        base.update();
    }

    public override void drawGizmos()
    {
        if (!Application.isEditor)
            return;

        base.drawGizmos();
    }

    public void drawBackground(int xstart, int ystart, int xrange, int yrange)
    {
        map.drawBackground(xstart, ystart, xrange, yrange);
    }

    public void drawPlatforms(int xstart, int ystart, int xrange, int yrange)
    {
        map.drawPlatforms(xstart, ystart, xrange, yrange);
    }

    public void drawForeground(int xstart, int ystart, int xrange, int yrange)
    {
        map.drawForeground(xstart, ystart, xrange, yrange);
    }

    public void drawState(int xstart, int ystart, int xrange, int yrange)
    {
        map.drawState(xstart, ystart, xrange, yrange);
    }

    public void OnDrawTile(int x, int y)
    {
        if ((GetTileInfo(x, y) & TileInfo.Placeable) == TileInfo.Placeable)
            placeableLayer.draw(x, y);
    }

    public override void draw(string camera, int xstart, int ystart, int xrange, int yrange)
    {
        // No drawing for any camera happens until refreshTileData has built the map.
        if (map == null)
            return;

        lastStart.x = xstart;
        lastStart.y = ystart;
        lastEnd.x = xrange;
        lastEnd.y = yrange;

        // Each camera pass draws its own layer: the back camera draws the background and starts
        // the placeable pass, the default camera draws platforms and the world mesh, and the front
        // camera draws foreground and tile state.
        if (camera == "BackCamera")
        {
            placeableLayer.startDraw();
            spriteEffects.draw(EffectDepth.First);
            drawBackground(xstart, ystart, xrange, yrange);
        }

        if (camera == "Default Camera")
        {
            spriteEffects.draw(EffectDepth.Background);
            drawPlatforms(xstart, ystart, xrange, yrange);
            // The world mesh is recalculated for the visible range on every default-camera pass,
            // before base.draw runs.
            map.CalculateWorldMesh(xstart, ystart, xrange, yrange, this);
            base.draw(camera, xstart, ystart, xrange, yrange);

            PostDrawEntities(xstart, ystart, xrange, yrange);
        }

        if (camera == "FrontCamera")
        {
            spriteEffects.draw(EffectDepth.Foreground);
            drawForeground(xstart, ystart, xrange, yrange);
            drawState(xstart, ystart, xrange, yrange);
            spriteEffects.draw(EffectDepth.Last);
        }

        // Don't use lighting on server
        if (gc.net.IsServer == false && camera == "Light Override")
            nLighting.Draw(xstart, ystart, xrange, yrange);

        // Dont use lighting on server
        if (gc.net.IsServer == false && camera == "Light Color")
            nLighting.DrawColors();

        // NoLight effects and entity overlays are drawn in a separate overlay pass.
        if (camera == "OverlayCamera")
        {
            spriteEffects.draw(EffectDepth.NoLight);
            drawEntitiesOverlay();
        }
    }

    public virtual void PostDrawEntities(int xstart, int ystart, int xrange, int yrange)
    {

    }

    /// <summary>
    /// Goes through a step of tiles
    /// </summary>
    public static void foreTileCircle(int px, int py, int width, int height, int range, OnStepTile onTileStep)
    {
        // The bounding box is clamped to [0, width] and [0, height] and its upper ends are
        // exclusive. Example: px=5, range=2, width=100 gives x from 3 up to 6, so column 7 is
        // skipped while column 3 is kept.
        int xstart = Mathf.Clamp(px - range, 0, width);
        int ystart = Mathf.Clamp(py - range, 0, height);
        int xrange = Mathf.Clamp(px + range, 0, width);
        int yrange = Mathf.Clamp(py + range, 0, height);

        for (int x = xstart; x < xrange; x++)
        {
            for (int y = ystart; y < yrange; y++)
            {
                // Uses squared distance, so the sqrt is avoided, and it compares inclusively. (3,
                // 5) is 4 away squared from (5, 5) with range 2, so it is still visited; a range
                // of 0 visits nothing.
                float distance = (new Vector2(px, py) - new Vector2(x, y)).sqrMagnitude;
                if (distance > range * range)
                    continue;

                onTileStep(x, y);
            }
        }
    }

    /// <summary>
    /// Goes through a step of tiles
    /// </summary>
    public void foreachTileCircle(int px, int py, int range, OnStepTile onTileStep)
    {
        // Same as foreTileCircle, but bounded by this world's own width and height instead of
        // passed-in dimensions.
        int xstart = Mathf.Clamp(px - range, 0, width);
        int ystart = Mathf.Clamp(py - range, 0, height);
        int xrange = Mathf.Clamp(px + range, 0, width);
        int yrange = Mathf.Clamp(py + range, 0, height);

        for (int x = xstart; x < xrange; x++)
        {
            for (int y = ystart; y < yrange; y++)
            {
                float distance = (new Vector2(px, py) - new Vector2(x, y)).sqrMagnitude;
                if (distance > range * range)
                    continue;

                onTileStep(x, y);
            }
        }
    }

    public static int GetPointHash(UInt16 x, UInt16 y)
    {
        // Packs x into the high 16 bits and y into the low 16 bits. Example: x=3, y=7 gives
        // 0x00030007, which is 196615. An x of 0x8000 or more gives a negative int.
        return (int)((x << 16) | (y & 0xFFFF));
    }

    public static void GetPointHash(int hash, out UInt16 x, out UInt16 y)
    {
        // The arithmetic shift can sign-extend a negative hash, but the UInt16 cast drops those
        // bits, so every packed pair round-trips exactly.
        x = (UInt16)(hash >> 16);
        y = (UInt16)(hash & 0xFFFF);
    }

    public virtual bool GetSolid(int x, int y)
    {
        // Anything outside the grid counts as solid, so callers treat the world edges as walls.
        if (x < 0 || x >= width)
            return true;
        if (y < 0 || y >= height)
            return true;

        // Only collision data equal to 1 counts as solid.
        return (int)terrain[y, x].GetCollisionData() == 1;
    }

    public virtual TerrainType GetForeground(int x, int y)
    {
        // Out-of-range reads return Empty or None rather than throwing; the getters below follow
        // the same rule.
        if (x < 0 || x >= width)
            return TerrainType.Empty;
        if (y < 0 || y >= height)
            return TerrainType.Empty;

        return terrain[y, x].foreground;
    }

    public virtual TerrainType GetBackground(int x, int y)
    {
        if (x < 0 || x >= width)
            return TerrainType.Empty;
        if (y < 0 || y >= height)
            return TerrainType.Empty;

        return terrain[y, x].background;
    }

    public virtual TileState GetState(int x, int y)
    {
        if (x < 0 || x >= width)
            return TileState.None;
        if (y < 0 || y >= height)
            return TileState.None;

        return terrain[y, x].state;
    }

    public virtual TileInfo GetTileInfo(int x, int y)
    {
        if (x < 0 || x >= width)
            return TileInfo.None;
        if (y < 0 || y >= height)
            return TileInfo.None;

        return tileInfo[y, x];
    }

    public virtual void AddTileInfoFlag(int x, int y, TileInfo flag)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        // Adds flag bits with OR and leaves the tile's other flags intact.
        tileInfo[y, x] |= flag;
    }

    public virtual void SetTileInfoFlag(int x, int y, TileInfo flag)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        // Replaces the whole flag set for the tile instead of adding to it.
        tileInfo[y, x] = flag;
    }


    public virtual void AddTileInfoFlag(int uniqueID, TileInfo flag)
    {
        UInt16 x;
        UInt16 y;
        // uniqueID is a value packed by GetPointHash; it is unpacked here into tile coordinates.
        GetPointHash(uniqueID, out x, out y);

        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        tileInfo[y, x] |= flag;
    }
    
    public virtual void RemoveTileInfoFlag(int x, int y, TileInfo flag)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        // Clears only the given bits and keeps the rest.
        tileInfo[y, x] &= ~flag;
    }

    public virtual void RemoveTileInfoFlag(int uniqueID, TileInfo flag)
    {
        UInt16 x;
        UInt16 y;
        GetPointHash(uniqueID, out x, out y);

        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        tileInfo[y, x] &= ~flag;
    }

    public virtual bool GetDisabled(int x, int y)
    {
        if (x < 0 || x >= width)
            return false;
        if (y < 0 || y >= height)
            return false;

        return terrain[y, x].disabled;
    }

    public virtual void SetDisabled(int x, int y, bool disabled, bool replicated = true)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        // When connected, the change is also passed to the network chunk that covers the tile, if
        // one is found. With replicated set to false, only the local terrain changes.
        if (gc.net.IsConnected && replicated)
        {
            WorldNetChunk chunk = null;
            if (ENet.i.getWorldNetChunk(x, y, worldID, out chunk))
                chunk.SetDisableTile(x, y, disabled);
        }

        // The local tile is updated whether or not a network chunk was found.
        terrain[y, x].disabled = disabled;
    }

    public virtual bool IsPlatform(int x, int y)
    {
        if (x < 0 || x >= width)
            return false;
        if (y < 0 || y >= height)
            return false;

        return terrain[y, x].IsPlatform();
    }

    public virtual void SetForeground(int x, int y, TerrainType terrainType, bool batched = false)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;
        
        // Batched writes, or writes made before the map exists, touch only the terrain array;
        // otherwise the change goes through the map.
        if (map == null || batched)
        {
            terrain[y, x].foreground = terrainType;
            // Changing the foreground always resets the tile state to None, on both paths.
            terrain[y, x].state = TileState.None;
        }
        else
        {
            map.setTile(LayerType.Foreground, x, y, terrainType);
            map.setTileState(x, y, TileState.None);
        }
    }

    public virtual void SetBackground(int x, int y, TerrainType terrainType, bool batched = false)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        if (map == null || batched)
            terrain[y, x].background = terrainType;
        else
        {
            map.setTile(LayerType.Background, x, y, terrainType);
        }
    }

    public virtual void SetState(int x, int y, TileState state, bool batched = false)
    {
        if (x < 0 || x >= width)
            return;
        if (y < 0 || y >= height)
            return;

        if (map == null || batched)
        {
            // State is applied only to tiles that have a foreground; empty tiles ignore it.
            if (terrain[y, x].foreground != TerrainType.Empty)
                terrain[y, x].state = state;
        }
        else
        {
            if (terrain[y, x].foreground != TerrainType.Empty)
                map.setTileState(x, y, state);
        }
    }

    public void updateBackground(int x, int y)
    {
        // Pushes the stored background value back into the map. Unlike the setters, this has no
        // bounds check, so x and y must lie inside the grid.
        map.setTile(LayerType.Background, x, y, terrain[y, x].background);
    }
}

/// <summary>
/// Carries the load data consumed by EdgeWorld.onLoad. Any of the three ushort arrays may be null,
/// and onLoad then allocates a zeroed height by width array in its place.
/// </summary>
public class EdgeWorldSettings : WorldSettings
{
    public string tilesetSheet;
    public Tile[,] terrain;
    public ushort[,] foregroundData;
    public ushort[,] backgroundData;
    public ushort[,] stateData;
}
