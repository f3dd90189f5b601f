/*
 * Reads one body-part definition from JSON into public fields. The base constructor runs first and
 * exposes rootJson. The part type, placement, size, index and sprite name are then read from it,
 * and arm placement is read only for chest parts.
 */
using UnityEngine;

[Factory("Tangibles", "bodyPart")]
public class BodyPartData : TangibleData
{
    public Vector2 position;
    public Vector2 size;

    public BodyPart bodyPart;

    //chest only
    public Vector2 armPosition;
    public Vector2 armSize;

    public int index;

    public string sprite;

    public BodyPartData(LitJson.JsonData json)
        : base(json)
    {

        // The hyphenated key is tried first; the camelCase key is read only when that lookup
        // fails.
        if (!getEnum(rootJson, "body-part", out bodyPart))
            if (getEnum(rootJson, "bodyPart", out bodyPart)){}
        getVector2(rootJson, "position", out position);
        getVector2(rootJson, "size", out size);
        getInt(rootJson, "index", out index);
        getString(rootJson, "sprite", out sprite);
        
        if(bodyPart == BodyPart.Chest)
        {
            getVector2(rootJson, "arm-position", out armPosition);
            getVector2(rootJson, "arm-size", out armSize);
        }

    }
}
