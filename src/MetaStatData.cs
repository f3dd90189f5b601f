/*
 * Tangible data registered as "metastat" that adds nothing to TangibleData's JSON loading.
 */
using UnityEngine;
using LitJson;


[Factory("Tangibles", "metastat")]
public class MetaStatData : TangibleData
{
    public MetaStatData(JsonData data)
        : base(data)
    {

    }
}
