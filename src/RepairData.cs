/*
 * Tool settings for repairing: the tick interval, the amount repaired per tick and the maximum
 * beam reach, read from JSON keys. Each default is assigned again whenever its key is missing.
 */
using UnityEngine;

[Factory( "Tangibles", "repair" ) ]
public class RepairData : ToolData
{
    public float repairRate = 0.25f;
    public int repairPerTick = 5;
    public float repairMaxDistance = 16;

    public RepairData(LitJson.JsonData data)
        : base(data)
    {
        // The JSON key is "repairTickTime", but it fills repairRate, which RepairGun uses as its
        // timer interval.
        if (!TangibleData.getFloat(data, "repairTickTime", out repairRate))
            repairRate = 0.25f;

        if (!TangibleData.getInt(data, "repairPerTick", out repairPerTick))
            repairPerTick = 5;

        if (!TangibleData.getFloat(data, "repairMaxDistance", out repairMaxDistance))
            repairMaxDistance = 16f;
    }
}
