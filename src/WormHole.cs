/*
 * Placeable portal that keeps its routing in customData and moves players between worlds when
 * activated. QuickWormhole places it in a world and writes the type, input, output and portalID
 * keys through SetData; GetData reads them back, and the other methods rely on it. OnActivate
 * warps the player to the overworld when the input is the shared start routing. Otherwise it asks
 * the world manager to move the player, and in the callback DoMove repoints this wormhole and the
 * matching one in the new world. The currentAnim field drives a play-once idle, then a deactivate
 * animation, after which the placeable removes itself.
 */
using Lidgren.Network;
using UnityEngine;

[Factory("Placeables", "EnterWormHole")]
public class WormHole : PlaceableScript
{
    private int portalID;

    // the tag of the wormhole a world is entered by, and the input that routes back to the system
    public const string Tag = "from_overworld";
    /// <summary>
    /// Equal to the literal that OnActivate compares the input with to choose a warp to the
    /// overworld.
    /// </summary>
    public const string routing = "shared_worlds/start";

    public override void OnInit()
    {
        // Starts on idle; OnVisibleUpdate moves on once this animation's loopCount leaves zero.
        placeable.currentAnimation = placeable.animations["HoleIdle"];
        currentAnim = "HoleIdle";
    }

    public override bool CanActivate()
    {
        return true;
    }

    public static void QuickWormhole(string guid, EdgeDynamicWorld world, Point point, AlternateWorldType type, string inputName, string targetTag, int portalID)
    {
        var data = EGame.i.getDatabase().getTangible<PlaceableData>(guid);

        Point[] cover;
        Point[] perimeter;
        FixtureType ftype;

        // CanPlace must succeed before Place is tried; either failure logs and returns before any
        // customData is written.
        if (!world.CanPlace(data, point.x, point.y, out cover, out perimeter, out ftype)) { Debug.LogError("Couldn't place"); return; }
        if (!world.Place(data, point.x, point.y, false, true)) { Debug.LogError("Couldn't place"); return; }

        // The placeable is fetched back at the same point so that its customData can be filled in.
        var placeable = world.placeableLayer.GetPlaceable(point);

        if (placeable == null)
        {
            Debug.LogError("Couldn't place");
            return;
        }

        SetData(placeable, type, inputName, targetTag, portalID);
    }

    public static void SetData(Placeable wormhole, AlternateWorldType type, string inputName, string targetTag, int portalID)
    {
        // Type is stored as a byte, so GetData reads it back as a byte before casting.
        wormhole.customData.set("type", (byte)type);
        wormhole.customData.set("input", inputName);
        wormhole.customData.set("output", targetTag);
        wormhole.customData.set("portalID", portalID);
    }

    /// <summary>
    /// Returns false at the first missing key and leaves the later outs at their defaults; e.g. a
    /// wormhole with type and input but no output yields targetTag null and portalID 0.
    /// </summary>
    public static bool GetData(Placeable wormhole, out AlternateWorldType type, out string inputName, out string targetTag, out int portalID)
    {
        type = AlternateWorldType.Temp;
        inputName = null;
        targetTag = null;
        portalID = 0;
        var wtype = (byte)0;
        if (!wormhole.customData.get("type", out wtype)) return false;
        type = (AlternateWorldType)wtype;
        if (!wormhole.customData.get("input", out inputName)) return false;
        if (!wormhole.customData.get("output", out targetTag)) return false;
        if (!wormhole.customData.get("portalID", out portalID)) return false;
        return true;
    }

    private string currentAnim = string.Empty;

    private float maxLifeTime = 10f;

    public override void OnVisibleUpdate()
    {
        // Once idle has looped, the deactivate animation takes over.
        if (currentAnim == "HoleIdle" && placeable.currentAnimation.loopCount != 0)
        {
            placeable.currentAnimation = placeable.animations["HoleDeactivate"];
            currentAnim = "HoleDeactivate";
        }

        if (currentAnim == "HoleDeactivate" && placeable.currentAnimation.loopCount != 0)
        {
            // When the deactivate animation has looped, the wormhole removes itself from its
            // world's placeable layer.
            placeable.world.placeableLayer.RemovePlaceable(placeable, true, false);
        }
    }

    public void Close()
    {
        // Rewinding first makes deactivate play from its start, so OnVisibleUpdate waits a full
        // loop before removal.
        placeable.animations["HoleDeactivate"].rewind();
        placeable.currentAnimation = placeable.animations["HoleDeactivate"];
        currentAnim = "HoleDeactivate";
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        return true;
    }

    public override void OnRemoved()
    {
    }

    public override void OnPostLoad()
    {
        AlternateWorldType type = AlternateWorldType.Temp;
        string inputName;
        string targetTag;
        int portalID;

        // The return value is ignored; if the type key is missing, type stays Temp and the
        // wormhole is removed.
        GetData(placeable, out type, out inputName, out targetTag, out portalID);

        // Unsaved worlds are removed
        if (type == AlternateWorldType.Temp)
        {
            placeable.world.placeableLayer.RemovePlaceable(placeable, true, false);
        }
    }

    public override void OnActivate(PlayerEntity activator)
    {
        // When gc.net.IsClient is true, activation does nothing here.
        if (gc.net.IsClient)
            return;

        AlternateWorldType type;
        string inputName;
        string targetTag;
        int portalID;

        // Missing keys leave input null, which the next step maps to the overworld start routing.
        GetData(placeable, out type, out inputName, out targetTag, out portalID);

        // Null to anywhere
        if (inputName == null)
        {
            inputName = "shared_worlds/start";
        }

        // Warping to the system
        if (inputName == "shared_worlds/start")
        {
            // Order for overworld warps: a nonzero portalID first, then the "pod" tag meaning the
            // master pod's middle, then the tag itself.
            if (portalID != 0)
            {
                EGame.i.WarpEntity(portalID, activator, EGame.i.getOverworld());
            }
            else if (targetTag == "pod")
            { // Warping to master pod
                EGame.i.WarpEntity(EGame.i.GetMasterPod().placeable.Middle, activator, EGame.i.getOverworld());
            }
            else
            {
                EGame.i.WarpEntity(targetTag, activator, EGame.i.getOverworld());
            }
            return;
        }

        // With a portalID, the tag is passed as an empty string; both branches finish in DoMove
        // once the new world's ID is known.
        if (portalID != 0)
        {
            EGame.i.getWorldManager().MoveToWorld(activator, type, inputName, string.Empty, portalID, delegate (ushort worldID)
            {
                DoMove(type, inputName, targetTag, portalID, worldID);
            });
        }
        else
        {
            EGame.i.getWorldManager().MoveToWorld(activator, type, inputName, targetTag, 0, delegate (ushort worldID)
            {
                DoMove(type, inputName, targetTag, portalID, worldID);
            });
        }
    }

    private void DoMove(AlternateWorldType type, string inputName, string targetTag, int portalID, ushort worldID)
    {
        // A null world stops here with no customData changed.
        var world = (EdgeAlternateWorld)EGame.i.getWorldByID(worldID);
        if (world == null) return;
        // The placeable in the new world that carries the target tag gets its output set to
        // world.systemName.
        Placeable placeable = world.placeableLayer.getPlaceableByTag(targetTag);
        if (placeable != null)
        {
            placeable.customData.set("output", world.systemName);
        }
        this.placeable.customData.set("lastOutput", world.systemName);
        // Input now names the new world, so later activations route to that same world until
        // onWorldRemoved restores it.
        this.placeable.customData.set("input", world.systemName);
        // When the world is removed, types other than Saved get their original input back, and a
        // collapsed world also removes this wormhole.
        world.onWorldRemoved += delegate ()
        {
            if (type != AlternateWorldType.Saved)
            {
                this.placeable.customData.set("input", inputName);
            }

            if (world.collapsed)
            {
                this.placeable.world.placeableLayer.RemovePlaceable(this.placeable, true, false);
            }
        };
    }
}
