/*
 * Registers "planetoid_event" in the Tangibles factory and builds it purely from JSON through
 * EventData.
 */
using LitJson;

[Factory( "Tangibles", "planetoid_event" )]
public class PlanetoidEventData : EventData
{
    public PlanetoidEventData(JsonData data)
        :base(data)
    {
    }
}
