/*
 * Builds placement maps for a layer without a world: homes and per-frame updaters are keyed by
 * UniqueID, and covered tiles by tile hash. PlaceableLayer.OverrideSetup later takes these
 * dictionaries over.
 */
using System.Collections.Generic;

public class PlaceableLayerDefine {
    public Dictionary<int, Placeable> placeableHomes = new Dictionary<int, Placeable>();
    public Dictionary<int, Placeable> placeableAreas = new Dictionary<int, Placeable>();
    public Dictionary<int, Placeable> placeableUpdate = new Dictionary<int, Placeable>();


    /// <summary>
    /// Skips the placeable if its home tile or any covered tile is already used or its UniqueID is
    /// known; all checks run before any map is written.
    /// </summary>
    public void AddPlaceable(Placeable placeable) {
        if (placeable == null)
            return;
        if (GetPlaceable(placeable.area[0].x, placeable.area[0].y) != null) {
            return;
        }
        if (placeable == null || placeable.data == null)
            return;
        lock (placeableHomes)
        {
            if (placeableHomes.ContainsKey(placeable.UniqueID))
                return;
        }
        for (int i = 0; i < placeable.area.Length; i++) {
            if (placeableAreas.ContainsKey(placeable.area[i].GetHash()))
                return;
        }
        lock (placeableHomes) {
            placeableHomes.Add(placeable.UniqueID, placeable);
        }
        for (int i = 0; i < placeable.area.Length; i++) {
            placeableAreas.Add(placeable.area[i].GetHash(), placeable);
        }
        if (placeable.data.needUpdate == true && placeable.data.sleeps == false) {
            placeableUpdate.Add(placeable.UniqueID, placeable);
        }
    }

    /// <summary>
    /// Finds the placeable covering any tile, not only its home tile.
    /// </summary>
    public Placeable GetPlaceable(int x, int y) {
        int hash = EdgeWorld.GetPointHash((ushort)x, (ushort)y);
        Placeable p = null;
        placeableAreas.TryGetValue(hash, out p);
        return p;
    }
}
