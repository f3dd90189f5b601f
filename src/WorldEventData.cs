/*
 * Holds a world event's definition from JSON, adding its lifetime in seconds.
 */
using LitJson;

[Factory("Tangibles", "worldevent")]
public class WorldEventData : TangibleData
{
    public float lifeTime;

    public WorldEventData(JsonData json) : base(json)
	{
        getFloat(json, "lifeTime", out lifeTime);
    }
}
