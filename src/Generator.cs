/*
 * A placeable whose animation shows the "true" or "false" state, chosen by Powered. It saves and
 * restores a StartUnpowered flag through the placeable's custom data and refreshes it when that
 * field is edited. It caches the minimum energy from its EnergyGeneratorData when placed and when
 * the world is ready. AreaEnergyCheck tests the highest sampled energy under its area against a
 * threshold on the overworld, and passes in any other world.
 */
using UnityEngine;

[Factory("Placeables", "Generator")]
public class Generator : PlaceableScript
{

    private float minEnergy;
    private float EnergyCheck;
    private bool StartUnpowered;

    public Generator()
    {}

    public override void OnInit()
    {
        // Starts on the "false" animation when the placeable defines one.
        if (placeable.animations.ContainsKey("false"))
            placeable.currentAnimation = placeable.animations["false"];
    }

    public override void OnPlaced(PlayerEntity placer)
    {
        // Reads from the data cast to EnergyGeneratorData; the same read repeats in OnWorldReady.
        minEnergy = (placeable.data as EnergyGeneratorData).minEnergy;
    }

    public override void OnPostLoad()
    {
        // Loaded after load and saved before save, so the flag round-trips through customData
        // under the same key.
        placeable.customData.get("StartUnpowered", out StartUnpowered);
    }

    public override void OnPreSave()
    {
        placeable.customData.set("StartUnpowered", StartUnpowered);
    }

    public override void OnFieldChanged(string fieldName)
    {
        if (fieldName == "StartUnpowered")
            placeable.customData.get("StartUnpowered", out StartUnpowered);
    }

    public override void OnVisibleUpdate()
    {
        // The presence of a "false" animation is taken to mean a "true" one exists as well. The
        // current animation is assigned only when it differs, so an unchanged state does not
        // reassign it each update.
        if (placeable.animations.ContainsKey("false"))
        {
            Animation anim = Powered() ? placeable.animations["true"] : placeable.animations["false"];
            if (anim != placeable.currentAnimation)
                placeable.currentAnimation = anim;
        }

    }

    public override void OnDamageDisabled()
    {
        base.OnDamageDisabled();
    }

    public override void OnRepairEnabled()
    {
        base.OnRepairEnabled();
    }
    
    public override void OnWorldReady()
    {
        minEnergy = (placeable.data as EnergyGeneratorData).minEnergy;

        if (StartUnpowered)
        {
            return;
        }
    }

    public override bool CanRemove(PlayerEntity remover)
    {
        return true;
    }

    /// <summary>
    /// Returns true in every case, so OnVisibleUpdate selects the "true" animation.
    /// </summary>
    bool Powered()
    {
        return true;
    }

    public bool AreaEnergyCheck(float theminEnergy)
    {
        if (placeable.world == EGame.i.getOverworld())
        {
            // Stores the peak energy across the area, not the sum. For example, samples 2, 5 and 3
            // give 5, which passes a threshold of 5 but fails 6.
            EnergyCheck = 0f;
            foreach (Point point in placeable.area)
            {
                float EnergyIn = EGame.i.getOverworld().energyMap.SampleEnergy(point.x, point.y);
                if (EnergyCheck < EnergyIn)
                    EnergyCheck = EnergyIn;
            }

            if (EnergyCheck >= theminEnergy)
            return true;
            else
                return false;
        }
        else
          return true;

    }

}
