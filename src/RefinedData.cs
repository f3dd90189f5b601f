/// <summary>
/// Refined items don't need to really override anything, except maybe for setting an Item define, this class will parse the JsonData (mostly for the newly added Tangible Data) which will be saved as a Refined tangible for that item
/// </summary>
[Factory("Tangibles", "refined")]
public class RefinedData : TangibleData {
	

    /// <summary>
    /// basic, nothing special
    /// </summary>
    /// <param name="data"></param>
    public RefinedData(LitJson.JsonData data) : base(data)
    {
        // Every refined tangible gets the RefinedDefine item define, the name RefinedDefine
        // registers under.
        this.itemDefine = "RefinedDefine";
    }	
}
