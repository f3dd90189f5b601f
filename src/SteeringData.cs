/*
 * Steering tuning built from JSON data and tagged with Factory("Tangibles", "steering"). Each
 * field is read with TangibleData.getFloat or getVector2 and falls back to a fixed value when the
 * read fails, so the field initializers are always overwritten.
 */
using LitJson;
using UnityEngine;

[Factory("Tangibles", "steering")]
public class SteeringData : TangibleData
{
    public float wanderRadius = 0;
    public float wanderDistance = 0;
    public float wanderJitter = 0;
    public float wanderPower = 0;

    public float pursuitPower = 0;
    public Vector2 pursuitOffset = Vector2.zero;

    public float evadePower = 0;

    public float pathPower = 0;

    public float separationPower = 0;

    public SteeringData(JsonData data)
        : base(data)
    {
        // The fallbacks differ from the initializers: wanderRadius 10, wanderDistance 1,
        // wanderJitter 0.25 and wanderPower 1 turn wandering on for data that omits it, while the
        // pursuit, evade, path and separation powers fall back to 0.
        if (!TangibleData.getFloat(data, "wanderRadius", out this.wanderRadius))
            this.wanderRadius = 10;

        if (!TangibleData.getFloat(data, "wanderDistance", out this.wanderDistance))
            this.wanderDistance = 1;

        if (!TangibleData.getFloat(data, "wanderJitter", out this.wanderJitter))
            this.wanderJitter = 0.25f;

        if (!TangibleData.getFloat(data, "wanderPower", out this.wanderPower))
            this.wanderPower = 1;

        if (!TangibleData.getFloat(data, "pursuitPower", out this.pursuitPower))
            this.pursuitPower = 0;

        if (!TangibleData.getVector2(data, "pursuitOffset", out this.pursuitOffset))
            this.pursuitOffset = Vector2.zero;
        
         if (!TangibleData.getFloat(data, "evadePower", out this.evadePower))
            this.evadePower = 0;

         if (!TangibleData.getFloat(data, "pathPower", out this.pathPower))
            this.pathPower = 0;

         if (!TangibleData.getFloat(data, "separationPower", out this.separationPower))
            this.separationPower = 0;
    }
}
