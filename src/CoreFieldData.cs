using LitJson;

[FactoryAttribute("Tangibles", "corefield")]
/// <summary>
/// constains an array of condition names that this core field supports
/// </summary>
public class CoreFieldData : TangibleData
{
    public string[] validFields;

    public CoreFieldData(JsonData data) : base( data)
    {
        // The key is required, and each element must be a JSON string, because the cast does not
        // convert other types.
        JsonData arrayData = data[f.S.A.jn(-1639524671)];
        validFields = new string[arrayData.Count];
        for (int i = 0; i < arrayData.Count; i++)
        {
            validFields[i] = (string)arrayData[i];
        }
    }
}
