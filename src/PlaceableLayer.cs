/*
 * Tracks every placeable in one world layer in three maps keyed by point hash: homes by the
 * placeable's first area tile, areas by each tile it covers, and an update set for placeables that
 * tick every frame. Placeables that sleep go into 64-by-64 tile sectors instead.
 * UpdatePlayerSectors wakes the sectors around a player for a timed window, and update() ticks
 * awake and updating placeables, puts expired sectors back to sleep, runs queued removals and
 * releases time-delayed placeables. Adding and removing keep the tile info flag, the universal
 * registry and, on a server, the network chunk in step with these maps.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using System;

public class PlaceableLayer {
    /// <summary>
    /// Drawn once at each tile hash queued in scaffoldingPoint.
    /// </summary>
    Image scaffoldingImage;
    Image placeableAreaOverlay;
    public int width;
    public int height;

    public PlaceableLayer(int width, int height) {
        this.width = width;
        this.height = height;

        scaffoldingImage = new Image("Scaffolding");
        placeableAreaOverlay = new Image("EditorUI_Area");
        placeableAreaOverlay.color = new Color(0.5f,1f,1f,1f);
    }

    /// <summary>
    /// Keyed by area[0].GetHash(), giving one entry per placeable, so Count and the listing methods
    /// see each placeable once. It is also the lock object used by most readers and writers.
    /// </summary>
    Dictionary<int, Placeable> placeableHomes = new Dictionary<int, Placeable>();
    /// <summary>
    /// Keyed by every tile hash in a placeable's area, so a multi-tile placeable appears once per
    /// tile; point lookups and overlap checks use this map.
    /// </summary>
    Dictionary<int, Placeable> placeableAreas = new Dictionary<int, Placeable>();
    /// <summary>
    /// Holds placeables with needUpdate set and sleeps clear, keyed by their home hash; update()
    /// ticks each of them every frame.
    /// </summary>
    Dictionary<int, Placeable> placeableUpdate = new Dictionary<int, Placeable>();
    /// <summary>
    /// Delayed placeables, ordered by the game time at which they may rejoin placeableUpdate. Keys
    /// must be unique, which DelayUpdate ensures by nudging the time.
    /// </summary>
    SortedList<double, Placeable> placeableDelaying = new SortedList<double, Placeable>();

    /// <summary>
    /// Sleeping placeables grouped by sector ID; only those with sleeps set and needUpdate clear
    /// are added.
    /// </summary>
    Dictionary<int, List<Placeable>> sectors = new Dictionary<int, List<Placeable>>();
    /// <summary>
    /// Placeables woken out of sectors; they are ticked in update() until their sector's wake time
    /// runs out.
    /// </summary>
    List<Placeable> awakePlaceables = new List<Placeable>();
    HashSet<int> awakeSectors = new HashSet<int>();
    /// <summary>
    /// Game time after which each awake sector goes back to sleep.
    /// </summary>
    Dictionary<int, float> sectorWakeTimes = new Dictionary<int, float>();

    public BetterList<Placeable> visiblePlaceables = new BetterList<Placeable>();
    public Dictionary<uint, Placeable> placeableByPIOSNodeID = new Dictionary<uint, Placeable>();

    public int Count { get { return placeableHomes.Count; } }

    public List<Placeable> GetPlaceableValues()
    {
        return new List<Placeable>(placeableHomes.Values);
    }

    /// <summary>
    /// Scans homes in order for the first placeable whose custom data has a "tag" entry equal to
    /// tag, and returns null if there is none. Among several matches, dictionary enumeration order
    /// decides which one is returned.
    /// </summary>
    public Placeable getPlaceableByTag(string tag) {
        string val = string.Empty;
        lock (placeableHomes) {
            foreach (int p in placeableHomes.Keys) {
                val = string.Empty;
                if (placeableHomes.ContainsKey(p) == true && placeableHomes[p].customData.get("tag", out val)) {
                    if (val == tag) {
                        return placeableHomes[p];
                    }
                }
            }
        }
        return null;
    }

    public void DungeonEnterRoom(PlayerEntity playerEntity) {
        // Iterates over a copy, so changes to placeableHomes made during the callbacks do not
        // break the loop.
        List<Placeable> placeables = new List<Placeable>(placeableHomes.Values);
        for (int i = 0; i < placeables.Count; i++) {
            placeables[i].DungeonPlayerEnter(playerEntity);
        }
    }
    /// <summary>
    /// Tile hashes to draw scaffolding on; drawScaffolding uses them and then clears the list on
    /// each call.
    /// </summary>
    BetterList<int> scaffoldingPoint = new BetterList<int>();

    /// <summary>
    /// Empties the three placement maps and the scaffolding points; sector lists, awake state and
    /// delays are not touched here.
    /// </summary>
    public void clear() {
        placeableHomes.Clear();
        placeableAreas.Clear();
        placeableUpdate.Clear();
        scaffoldingPoint.Clear();
    }

    /// <summary>
    /// A sector is the 64-tile block containing the point, hashed like a tile: point (130, 70)
    /// gives block (2, 1) and that block's hash.
    /// </summary>
    public int GetSectorID(Point point) {
        ushort x = (ushort)(point.x / 64);
        ushort y = (ushort)(point.y / 64);
        return EdgeWorld.GetPointHash(x, y);
    }

    /// <summary>
    /// Only placeables that sleep and need no per-frame update are bucketed here. A sector's list
    /// is created the first time a placeable lands in it.
    /// </summary>
    public void AddToSector(Placeable placeable, Point point) {
        if (placeable.data.sleeps == false || placeable.data.needUpdate == true)
            return;
        int h = GetSectorID(point);
        List<Placeable> list = null;
        if (sectors.TryGetValue(h, out list) == false) {
            list = new List<Placeable>();
            sectors.Add(h, list);
        }
        list.Add(placeable);
    }

    /// <summary>
    /// Uses the same filter as AddToSector, so exactly the placeables that were added are removed;
    /// a missing sector list is ignored.
    /// </summary>
    public void RemoveFromSector(Placeable placeable, Point point) {
        if (placeable.data.sleeps == false || placeable.data.needUpdate == true)
            return;
        int h = GetSectorID(point);
        List<Placeable> list = null;
        if (sectors.TryGetValue(h, out list) == false) {
            return;
        }
        list.Remove(placeable);
    }

    /// <summary>
    /// Takes over the dictionaries of a prebuilt PlaceableLayerDefine by reference. It then binds
    /// each placeable to the world, runs OnCreate and the script init when a world is given, and
    /// rebuilds the sectors, tile flags and universal registration, which the define does not hold.
    /// </summary>
    public void OverrideSetup(EdgeDynamicWorld world, PlaceableLayerDefine placeableLayer)
    {
        placeableHomes = placeableLayer.placeableHomes;
        placeableAreas = placeableLayer.placeableAreas;
        placeableUpdate = placeableLayer.placeableUpdate;
        lock (placeableHomes) {
            foreach (var p in placeableHomes.Values) {
                p.world = world;
                if (p.world != null)
                    p.OnCreate();
                if (p.script != null && world != null) {
                    p.script.placeable = p;
                    p.script.init();
                }
                AddToSector(p, p.area[0]);
                if (p.world != null)
                    p.world.AddTileInfoFlag(p.area[0].x, p.area[0].y, TileInfo.Placeable);
                if (p.IsUniversalPlaceable())
                    EGame.i.GetUniversalPlaceables().RegisterPlaceable(p);
            }
        }
    }
        
    /// <summary>
    /// Registers a placeable without the eviction, OnPlaced callback or network sync that
    /// AddPlaceable performs. It returns without effect if the data is missing or any covered tile
    /// is already taken.
    /// </summary>
    public void InsertPlaceable(Placeable placeable) {
        if (placeable == null || placeable.data == null)
            return;
        lock (placeableHomes)
        {
            if (placeableHomes.ContainsKey(placeable.area[0].GetHash()))
                return;
        }
        // All tiles are checked before any is added, so a rejected placeable leaves the maps
        // unchanged.
        for (int i = 0; i < placeable.area.Length; i++) {
            if (placeableAreas.ContainsKey(placeable.area[i].GetHash()))
                return;
        }

        if (placeable.data.needUpdate == true && placeable.data.sleeps == false) {
            placeableUpdate.Add(placeable.area[0].GetHash(), placeable);
        }
        lock (placeableHomes) {
            AddToSector(placeable, placeable.area[0]);
            placeable.world.AddTileInfoFlag(placeable.area[0].x, placeable.area[0].y, TileInfo.Placeable);
            placeableHomes.Add(placeable.area[0].GetHash(), placeable);
        }
        for (int i = 0; i < placeable.area.Length; i++) {
            placeableAreas.Add(placeable.area[i].GetHash(), placeable);
        }
        if (placeable.IsUniversalPlaceable())
            EGame.i.GetUniversalPlaceables().RegisterPlaceable(placeable);
    }

    /// <summary>
    /// Clears non-blocking placeables off the footprint, rejects the placeable if any tile is still
    /// occupied, then fills the maps, sector, tile flag and universal registry. loaded=true skips
    /// OnPlaced. On a server the placeable is also added to the network chunk holding its home
    /// tile. Returns false on null or overlap.
    /// </summary>
    public bool AddPlaceable(Placeable placeable, bool loaded = false, PlayerEntity placer = null) {
        if (placeable == null)
            return false;

        // Non-blocking occupants are force-removed without dropping an item; blocking ones stay
        // and make the overlap checks below fail.
        for (int i = 0; i < placeable.area.Length; i++) {
            var tmp = GetPlaceable(placeable.area[i].GetHash());
            if (tmp != null && tmp.IsBlocking() == false)
                RemovePlaceable(tmp, true, false, null);
        }
        lock (placeableHomes)
        {
            if (placeableHomes.ContainsKey(placeable.area[0].GetHash()))
            {
                Console.WriteLine("Placeable already created at " + placeableHomes[placeable.area[0].GetHash()].data.guid);
                return false;
            }
        }
        for (int i = 0; i < placeable.area.Length; i++)
        {
            if (placeableAreas.ContainsKey(placeable.area[i].GetHash()))
            {
                Console.WriteLine("Placeable already created at " + placeableAreas[placeable.area[i].GetHash()].data.guid);
                return false;
            }
        }

        // Per-frame updaters go into placeableUpdate and sleeping ones into a sector through
        // AddToSector, so each placeable is ticked by one path at most.
        if (placeable.data.needUpdate == true && placeable.data.sleeps == false) {
            placeableUpdate.Add(placeable.area[0].GetHash(), placeable);
        }

        lock (placeableHomes) {
            placeableHomes.Add(placeable.area[0].GetHash(), placeable);
            AddToSector(placeable, placeable.area[0]);
            placeable.world.AddTileInfoFlag(placeable.area[0].x, placeable.area[0].y, TileInfo.Placeable);
        }
        for (int i = 0; i < placeable.area.Length; i++) {
            placeableAreas.Add(placeable.area[i].GetHash(), placeable);
        }
        if (!loaded)
            placeable.OnPlaced(placer);

        if(gc.net != null && gc.net.IsServer) {
            var worldNet = ENet.i.getWorldNet(placeable.world.worldID);
            WorldNetChunk chunk = null;
            if(worldNet != null)
                chunk = worldNet.getChunk(placeable.area[0].x, placeable.area[0].y);
            if (chunk != null)
                chunk.AddPlaceable(placeable, null, true);
        }
        if (placeable.IsUniversalPlaceable())
            EGame.i.GetUniversalPlaceables().RegisterPlaceable(placeable);
        return true;
    }

    /// <summary>
    /// Collects the scripts of type T from all placeables, in placeableHomes enumeration order.
    /// </summary>
    public List<T> GetPlaceables<T>() where T : PlaceableScript {
        List<T> scripts = new List<T>();
        lock(placeableHomes)
        foreach (Placeable p in placeableHomes.Values) {
            if (p.script is T)
                scripts.Add((T)p.script);
        }
        return scripts;
    }

    public List<Placeable> GetPlaceables(string tangibleGUID) {
        List<Placeable> placeables = new List<Placeable>();
        lock(placeableHomes)
        foreach (Placeable p in placeableHomes.Values) {
            if (p.data.guid == tangibleGUID)
                placeables.Add(p);
        }
        return placeables;
    }

    /// <summary>
    /// Fills the caller's array with matches instead of allocating a list. When fewer matches than
    /// the array length are found, a null follows the last one as a terminator; a full array has
    /// none, and extra matches are dropped. Example: an array of 4 with 2 matches becomes [a, b,
    /// null, previous].
    /// </summary>
    public void GetPlaceables(string tangibleGUID, ref Placeable[] placeables) {
        placeables[0] = null;
        int index = 0;
        lock (placeableHomes)
        {
            foreach (Placeable p in placeableHomes.Values)
            {
                if (p.data.guid == tangibleGUID)
                {
                    placeables[index++] = p;
                    if (index == placeables.Length)
                        return;
                }
            }
        }
        if (index < placeables.Length)
            placeables[index++] = null;
    }

    /// <summary>
    /// Same fill pattern as the array form of GetPlaceables, but matching data.type instead of
    /// guid.
    /// </summary>
    public void GetPlaceableByTangibleType(string tangibleType, ref Placeable[] placeables) {
        placeables[0] = null;
        int index = 0;
        lock (placeableHomes)
        {
            foreach (Placeable p in placeableHomes.Values)
            {
                if (p.data.type == tangibleType)
                {
                    placeables[index++] = p;
                    if (index == placeables.Length)
                        return;
                }
            }
        }
        if (index < placeables.Length)
            placeables[index++] = null;
    }

    /// <summary>
    /// Undoes the bookkeeping of AddPlaceable without calling the placeable's removal hooks,
    /// dropping an item or notifying the network chunk, but still marks it removed. Fails if its
    /// home or any covered tile is not registered.
    /// </summary>
    public bool SilentlyRemove(Placeable placeable) {
        if (placeable == null)
            return false;

        if (placeableHomes.ContainsKey(placeable.area[0].GetHash()) == false)
            return false;
        
        for (int i = 0; i < placeable.area.Length; i++) {
            if (placeableAreas.ContainsKey(placeable.area[i].GetHash()) == false)
                return false;
        }

        if (placeable.data.needUpdate == true && placeable.data.sleeps == false) {
            placeableUpdate.Remove(placeable.area[0].GetHash());
        }
        if (placeable.IsUniversalPlaceable())
            EGame.i.GetUniversalPlaceables().UnregisterPlaceable(placeable);

        placeableHomes.Remove(placeable.area[0].GetHash());
        RemoveFromSector(placeable, placeable.area[0]);
        awakePlaceables.Remove(placeable);
        placeable.world.RemoveTileInfoFlag(placeable.area[0].x, placeable.area[0].y, TileInfo.Placeable);
        for (int i = 0; i < placeable.area.Length; i++) {
            placeableAreas.Remove(placeable.area[i].GetHash());
        }
        placeable._removed = true;
        return true;
    }

    /// <summary>
    /// Unless forceRemove is set, placeable.removed(remover) decides and can refuse by returning
    /// false; a forced removal runs doRemove instead. After the maps are cleared, a recoverable
    /// placeable drops an item at its middle when leaveItem is set, and a server removes it from
    /// its network chunk.
    /// </summary>
    public bool RemovePlaceable(Placeable placeable, bool forceRemove = false, bool leaveItem = true, PlayerEntity remover = null) {
        if (placeable == null)
            return false;
        lock (placeableHomes)
        {
            if (placeableHomes.ContainsKey(placeable.area[0].GetHash()) == false)
                return false;
        }
        for (int i = 0; i < placeable.area.Length; i++) {
            if (placeableAreas.ContainsKey(placeable.area[i].GetHash()) == false)
                return false;
        }
        if (!forceRemove) {
            if (placeable.removed(remover) == false)
                return false;
        } else {
            placeable.doRemove();
        }

        if (placeable.data.needUpdate == true && placeable.data.sleeps == false) {
            placeableUpdate.Remove(placeable.area[0].GetHash());
        }
        if (placeable.IsUniversalPlaceable())
            EGame.i.GetUniversalPlaceables().UnregisterPlaceable(placeable);
        lock (placeableHomes) {
            placeableHomes.Remove(placeable.area[0].GetHash());
            RemoveFromSector(placeable, placeable.area[0]);
            awakePlaceables.Remove(placeable);
            placeable.world.RemoveTileInfoFlag(placeable.area[0].x, placeable.area[0].y, TileInfo.Placeable);
        }
        for (int i = 0; i < placeable.area.Length; i++) {
            placeableAreas.Remove(placeable.area[i].GetHash());
        }

        if (placeable.data.recoverable && leaveItem == true) {
            // The item is spawned with no network, on a server, or on any end that is not a
            // client, so a pure client never creates it locally.
            if (gc.net == null || !gc.net.IsClient || gc.net.IsServer) {
                Item i = new Item();
                i.TangibleGUID = placeable.data.guid;
                // Unique tangibles carry the placeable's name tag and serial over to the dropped
                // item, but only when both are set.
                if (i.getTangibleData().isUnique && placeable.NameTag != null && placeable.SerialID != 0) {
                    i.name = placeable.NameTag;
                    i.serialID = placeable.SerialID;
                }
                WorldItem.CreateWorldItem(placeable.Middle.x, placeable.Middle.y, placeable.world, i);
            }
        }
        if (gc.net != null && gc.net.IsServer) {
            var worldNet = ENet.i.getWorldNet(placeable.world.worldID);
            WorldNetChunk chunk = null;
            if (worldNet != null)
                chunk = worldNet.getChunk(placeable.area[0].x, placeable.area[0].y);
            if (chunk != null)
                chunk.RemovePlaceable((ushort)placeable.area[0].x, (ushort)placeable.area[0].y, null);
        }
        placeable._removed = true;
        return true;
    }

    /// <summary>
    /// Looks up by tile hash in placeableAreas, so any covered tile finds the placeable, not just
    /// its home tile.
    /// </summary>
    public Placeable GetPlaceable(int uniqueID) {
        if (!placeableAreas.ContainsKey(uniqueID))
            return null;
        return placeableAreas[uniqueID];
    }

    public Placeable GetPlaceable(Point point) {
        if (!placeableAreas.ContainsKey(point.GetHash()))
            return null;
        return placeableAreas[point.GetHash()];
    }

    public List<Placeable> GetAllPlaceables() {
        return new List<Placeable>(placeableHomes.Values);
    }

    /// <summary>
    /// Matches only the home tile (area[0]); other covered tiles return null.
    /// </summary>
    public Placeable GetPlaceableHome(Point point) {
        if (!placeableHomes.ContainsKey(point.GetHash()))
            return null;
        return placeableHomes[point.GetHash()];
    }

    List<Placeable> toRemove = new List<Placeable>();
    /// <summary>
    /// Queues a forced removal without an item drop; it runs during the next update(), after the
    /// tick loops.
    /// </summary>
    public void DelayedRemovedPlaceable(Placeable p) {
        toRemove.Add(p);
    }

    /// <summary>
    /// Wakes the player's sector and its eight neighbours for ten units of game time. Sectors that
    /// are already awake only get their expiry extended. Newly woken ones notify the formation
    /// manager and move their sleeping placeables into awakePlaceables.
    /// </summary>
    public void UpdatePlayerSectors(Point p, EdgeDynamicWorld world) {
        int[] neighbors = new int[9];
        neighbors[0] = GetSectorID(p);
        neighbors[1] = GetSectorID(new Point(p.x + 64, p.y));
        neighbors[2] = GetSectorID(new Point(p.x - 64, p.y));
        neighbors[3] = GetSectorID(new Point(p.x, p.y - 64));
        neighbors[4] = GetSectorID(new Point(p.x, p.y + 64));
        neighbors[5] = GetSectorID(new Point(p.x - 64, p.y - 64));
        neighbors[6] = GetSectorID(new Point(p.x + 64, p.y - 64));
        neighbors[7] = GetSectorID(new Point(p.x - 64, p.y + 64));
        neighbors[8] = GetSectorID(new Point(p.x + 64, p.y + 64));
        for (int i = 0; i < neighbors.Length; i++) {
            if (awakeSectors.Contains(neighbors[i])) {
                sectorWakeTimes[neighbors[i]] = (float)gc.system.Time + 10f;
            }
            else {
                world.formationManager.OnWakeSector(neighbors[i], world);
                sectorWakeTimes.Add(neighbors[i], (float)gc.system.Time + 10);
                awakeSectors.Add(neighbors[i]);
                List<Placeable> list = null;
                if (sectors.TryGetValue(neighbors[i], out list) == false)
                    continue;
                for (int j = 0; j < list.Count; j++) {
                    list[j].Wake();
                    awakePlaceables.Add(list[j]);
                }
            }
        }
    }

    List<Placeable> delaying = new List<Placeable>();
    /// <summary>
    /// Each frame this drops placeables marked for delay from placeableUpdate, puts expired sectors
    /// and their placeables to sleep, ticks awake and updating placeables, runs queued removals,
    /// and releases at most one delayed placeable that is due.
    /// </summary>
    public void update() {
        // Removal from placeableUpdate happens here rather than in DelayUpdate, so that dictionary
        // is not changed while the loop below enumerates it.
        for (int i = 0; i < delaying.Count; i++)
            placeableUpdate.Remove(delaying[i].area[0].GetHash());
        delaying.Clear();

        List<int> awakeList = new List<int>(awakeSectors);
        List<int> sleepSector = new List<int>();
        for (int i = 0; i < awakeSectors.Count; i++) {
            if (sectorWakeTimes[awakeList[i]] < gc.system.Time) {
                sleepSector.Add(awakeList[i]);
                sectorWakeTimes.Remove(awakeList[i]);
            }
        }
        awakeSectors.RemoveWhere(i => sleepSector.Contains(i));
        List<Placeable> sleep = new List<Placeable>();
        // Awake placeables are ticked before the sleep check, so one in an expired sector still
        // gets this frame's update.
        for (int i = 0; i < awakePlaceables.Count; i++) {
            awakePlaceables[i].update();
            if (!awakeSectors.Contains(GetSectorID(awakePlaceables[i].area[0]))) {
                awakePlaceables[i].Sleep();
                sleep.Add(awakePlaceables[i]);
            }
        }
        awakePlaceables.RemoveAll(i => sleep.Contains(i));

        foreach (Placeable p in placeableUpdate.Values) {
            p.update();
        }

        for (int i = 0; i < toRemove.Count; i++) {
            RemovePlaceable(toRemove[i], true, false, null);
        }
        toRemove.Clear();

        // Only the earliest key is examined per call. It rejoins placeableUpdate only if it is
        // still registered as the same placeable and is not already updating; otherwise the entry
        // is just dropped. Example: keys 105 and 105.0001, both due at time 106, are released on
        // two successive frames.
        if (placeableDelaying.Count > 0 && gc.system.Time > placeableDelaying.Keys[0]) {
            double key = placeableDelaying.Keys[0];
            if (!placeableUpdate.ContainsKey(placeableDelaying[key].area[0].GetHash()) && placeableDelaying[key] == GetPlaceable(placeableDelaying[key].UniqueID))
                placeableUpdate.Add(placeableDelaying[key].area[0].GetHash(), placeableDelaying[key]);
            placeableDelaying.Remove(key);
        }
    }

    /// <summary>
    /// Draws and then clears the queued scaffolding tiles. When the area overlay is shown, it tints
    /// every occupied tile in the view range, widened by 20 tiles and clamped to the layer size.
    /// Example: xstart 5 and xrange 30 widen to 50, giving x from 0 (clamped from -20) up to 30.
    /// </summary>
    public void drawScaffolding(int xstart, int ystart, int xrange, int yrange) {
        GL.Color(Color.white);
        if (scaffoldingPoint.size != 0 && scaffoldingImage.material != null) {
            GL.Begin(GL.QUADS);
            scaffoldingImage.material.SetPass(0);
            foreach (int v in scaffoldingPoint) {
                ushort x, y;
                EdgeWorld.GetPointHash(v, out x, out y);
                scaffoldingImage.drawTile(x, y, 0, 32, 32, 0f, 0f, false, false, 0f);
            }
            scaffoldingPoint.Clear();
            GL.End();
        }

        GL.Color(new Color(0.5f, 1f, 1f, 1f));
        GL.Begin(GL.QUADS);
        if (EGame.i.showPlaceableArea) {
            xrange += 20;
            yrange += 20;
            int startx = Mathf.Clamp(xstart - xrange / 2, 0, width);
            int starty = Mathf.Clamp(ystart - yrange / 2, 0, height);
            int endx = Mathf.Clamp(xstart + xrange / 2, 0, width);
            int endy = Mathf.Clamp(ystart + yrange / 2, 0, height);
            int tmp;
            for (int x = startx; x < endx; x++) {
                for (int y = starty; y < endy; y++) {
                    tmp = EdgeWorld.GetPointHash((ushort)x, (ushort)y);
                    if (placeableAreas.ContainsKey(tmp)) {
                        placeableAreaOverlay.draw(x, y, 0, 0);
                    }
                }
            }
        }
        GL.End();
    }

    #region Script
    public void startDraw() {
        visiblePlaceables.Clear();
    }

    /// <summary>
    /// Draws only from a home tile, so a multi-tile placeable is drawn once; a null entry is
    /// removed from the map instead of being drawn.
    /// </summary>
    public void draw(int x, int y) {
        int hash = EdgeWorld.GetPointHash((ushort)x, (ushort)y);
        Placeable p = null;
        if (placeableHomes.TryGetValue(hash, out p)) {
            if (p == null) {
                placeableHomes.Remove(hash);
                return;
            }

            visibleUpdate(p);
            draw(p);
        }
    }

    /// <summary>
    /// Also records the placeable as visible for this frame; startDraw clears that list.
    /// </summary>
    public void draw(Placeable placeable) {
        visiblePlaceables.Add(placeable);
        placeable.draw();
    }

    public void ready() {
        foreach (Placeable p in placeableHomes.Values) {
            p.ready();
        }
    }

    /// <summary>
    /// Serializes only the placeable whose home is at (x, y); any other tile writes nothing.
    /// </summary>
    public void SendPlaceable(int x, int y, BinaryWriter buffer) {
        Placeable p = GetPlaceableHome(new Point(x, y));
        if (p != null) {
            p.Flush(p.world, buffer, true);
        }
    }

    /// <summary>
    /// Loaded as already placed, so AddPlaceable skips OnPlaced; the placeable goes into the
    /// world's own layer.
    /// </summary>
    public Placeable ReceivePlaceable(EdgeDynamicWorld world, BinaryReader buffer) {
        Placeable p = Placeable.Load(world, buffer, null, true);
        world.placeableLayer.AddPlaceable(p, true);
        return p;
    }

    public void visibleUpdate(Placeable placeable)
    {
        placeable.visibleUpdate();
    }
    #endregion

    #region TimeScaling
    /// <summary>
    /// Affects only placeables that are currently in placeableUpdate: the placeable is removed at
    /// the next update() and queued to return at current time + t. A colliding key is shifted by
    /// 0.0001 until it is free. Example: time 100 and t 5, with 105 taken, gives 105.0001.
    /// </summary>
    public void DelayUpdate(Placeable placeable, double t) {
        if (placeableUpdate.ContainsKey(placeable.area[0].GetHash())) {
            delaying.Add(placeable);
            bool done = false;
            while (!done) {
                if (!placeableDelaying.ContainsKey(gc.system.Time + t)) {
                    placeableDelaying.Add(gc.system.Time + t, placeable);
                    done = true;
                }
                t += 0.0001;
            }
        }
    }
    /// <summary>
    /// Cancels a pending delay and puts the placeable straight back into placeableUpdate, whether
    /// or not it was delayed.
    /// </summary>
    public void ForceEndDelay(Placeable placeable) {
        delaying.Remove(placeable);
        var index = placeableDelaying.IndexOfValue(placeable);
        if (index > -1) {
            placeableDelaying.RemoveAt(index);
        }
        if (!placeableUpdate.ContainsKey(placeable.area[0].GetHash()))
            placeableUpdate.Add(placeable.area[0].GetHash(), placeable);
    }

    #endregion
}
