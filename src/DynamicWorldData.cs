using LitJson;

/// <summary>
/// The tangible an EdgeDynamicWorld is keyed by in the billboard quests' world factory (EoSFactoryKey&lt;EdgeDynamicWorld, DynamicWorldData&gt;)
/// </summary>
public class DynamicWorldData : TangibleData
{
    public DynamicWorldData(JsonData json) : base(json)
    {
    }
}
