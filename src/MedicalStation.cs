/*
 * Placeable that records in CanWork whether the background tile behind its middle is a structure
 * wall. The flag is stored in the placeable's custom data across saves. It is recomputed on load,
 * before save, when the world is ready and when placed.
 */
using UnityEngine;

[Factory("Placeables", "MedicalStation")]
public class MedicalStation : PlaceableScript
{
    bool CanWork;
    Timer HealTimeDelay = new Timer(0);
    Entity[] nearEntities = new Entity[12];
    float HealTime = 7;
    public override void OnInit()
    {
    }

    public override void OnPostLoad()
    {
        // The loaded value is overwritten at once by CheckTile, so the stored flag only matters
        // until this call.
        placeable.customData.get("CanWork", out CanWork);
        CheckTile();
    }

    public override void OnPreSave()
    {
        // The value saved is the one computed before this save; CheckTile runs after it is
        // written.
        placeable.customData.set("CanWork", CanWork);
        CheckTile();
    }

    public override void OnWorldReady()
    {
        CheckTile();
        base.OnWorldReady();
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        CheckTile();
    }

    public override void OnVisibleUpdate()
    {
        base.OnVisibleUpdate();
    }

    /// <summary>
    /// Samples the background at the middle truncated to whole tiles. For example, a middle of
    /// (10.7, 4.2) reads tile (10, 4). The twelve structure background types listed set CanWork to
    /// true, and any other type sets it to false.
    /// </summary>
    public void CheckTile()
    {
        TerrainType background = placeable.world.GetBackground((int)placeable.Middle.x, (int)placeable.Middle.y);
        switch (background)
        {
            case TerrainType.StructureDirt: CanWork = true; break;
            case TerrainType.StructureClay: CanWork = true; break;
            case TerrainType.StructureMud: CanWork = true; break;
            case TerrainType.StructureRock: CanWork = true; break;
            case TerrainType.StructureIce: CanWork = true; break;
            case TerrainType.StructureAluminum: CanWork = true; break;
            case TerrainType.StructureTitanium: CanWork = true; break;
                case TerrainType.StructureUranium: CanWork = true; break;
            case TerrainType.StructurePromethium: CanWork = true; break;
            case TerrainType.StructureRadium: CanWork = true; break;
            case TerrainType.StructureDarkMatter: CanWork = true; break;
            case TerrainType.StructureBiomass: CanWork = true; break;
            default: CanWork = false; break;
        }
    }
}
