/*
 * Placeable data that also reads a pingColor from the JSON's ".pingColor" entry.
 */
using LitJson;
using UnityEngine;

[FactoryAttribute("Tangibles", "beacon")]
public class BeaconData : PlaceableData
{
    public Color32 pingColor;
    public BeaconData(JsonData json)
        : base(json)
    {
        TangibleData.getColor32(json, ".pingColor", out pingColor);
    }
}
