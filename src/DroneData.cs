/*
 * Drone tangible data that adds a droneType enum, read from the "droneType" JSON key, on top of
 * sprite data.
 */
using LitJson;

[Factory("Tangibles", "drone")]
public class DroneData : SpritedData
{
    public DroneType droneType;

    public DroneData(JsonData data)
        : base(data)
    {
       TangibleData.getEnum<DroneType>(data, "droneType", out this.droneType);
    }

}
