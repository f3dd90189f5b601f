/*
 * Saw settings read from JSON, with each one falling back to a fixed value when its key is
 * missing.
 */
using LitJson;

[Factory("Tangibles", "ToolSaw")]
public class ToolSawData : ToolData
{
    public int damageApplied;
    public string cuttingSound;
    public string idleSound;
    public float length = 10;
    public int dropMod = 5;
    public string overlayFx = "";

    public ToolSawData(JsonData json)
        : base(json)
    {
        // The out arguments always overwrite the field initializers, so the fallbacks here are the
        // effective defaults. For example, dropMod is 0 when its key is absent.
        if (!getInt(json, "damage", out damageApplied))
            damageApplied = 5;

        if (!getFloat(json, "length", out length))
            length = 10;

        if (!getInt(json, "dropMod", out dropMod))
            dropMod = 0;

        if (!getString(json, "overlayFX", out overlayFx))
            overlayFx = "Dortario_CutFlame1";

        if (!getString(json, "cuttingSound", out cuttingSound))
            cuttingSound = "EoS_TangibleLaser";

        if (!getString(json, "idleSound", out idleSound))
            idleSound = "dortario_tools_match";
    }
}
