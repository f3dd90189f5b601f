/*
 * Holds one stage conditional's settings: the script name the conditional factory builds from, the
 * NameTag lists that PredefinedEvent.OnStageConditional applies to placeables, and whether meeting
 * it completes the event. Typed getters read further fields from jsonRef through TangibleData;
 * their initial locals are always replaced, since the callee must assign an out argument.
 */
using LitJson;

public class PredefinedEventConditional {
    public string script;
    public JsonData jsonRef;

    public string[] hiddenPlaceableName;
    public string[] shownPlaceableName;
    public string[] activatePlaceableName;
    public string[] deactivatePlaceableName;
    public string[] destroyPlaceableName;

    public bool completePredefinedEvent;

    public bool HasField(string field) {
        return jsonRef.Contains(field);
    }

    public string GetStringField(string field) {
        string finalString = string.Empty;
        TangibleData.getString(this.jsonRef, field, out finalString);
        return finalString;
    }

    public int GetIntField(string field) {
        int finalInt = 0;
        TangibleData.getInt(this.jsonRef, field, out finalInt);
        return finalInt;
    }


    public float GetFloatField(string field) {
        float finalFloat = 0.0f;
        TangibleData.getFloat(this.jsonRef, field, out finalFloat);
        return finalFloat;
    }

    public bool getBoolField(string field) {
        bool finalBool = false;
        TangibleData.getBoolean(this.jsonRef, field, out finalBool);
        return finalBool;
    }

}
