/*
 * Tool data read from JSON that assigns its items the SeedBehaviour behaviour.
 */
using UnityEngine;
using LitJson;

[Factory("Tangibles", "seed")]
public class SeedData : ToolData
{



    public SeedData(JsonData data) : base(data)
    {

        this.behaviour = "SeedBehaviour";

    }

}
