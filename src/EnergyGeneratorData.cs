/*
 * Reads a placeable's optional minEnergy value from its JSON, defaulting to zero, and ties the
 * data to the EnergyGeneratorDefine item define declared below.
 */
using LitJson;


[Factory("Tangibles", "energyGenerator")]
public class EnergyGeneratorData : PlaceableData
{
    public float minEnergy;
    public EnergyGeneratorData(JsonData json)
        : base(json)
    {
        if (!getFloat(rootJson, "minEnergy", out minEnergy))
        {
            minEnergy = 0;
        }
        this.itemDefine = "EnergyGeneratorDefine";
    }
}

[SingletonSet("ItemDefines", "EnergyGeneratorDefine")]
public class EnergyGeneratorDefine : ItemDefine
{
    public EnergyGeneratorDefine()
        : base()
    {
    }
}
