/*
 * Reads a tool group's frame count, grip set count and sprite tag; ToolData uses these to build
 * generated item icons.
 */
using UnityEngine;
using LitJson;

[FactoryAttribute("Tangibles", "toolGroup")]
public class ToolGroupData : TangibleData {

    public int frames = 0;
    public int sets = 0;
    public string tag = string.Empty;

    public ToolGroupData(JsonData json) : base(json) {
        TangibleData.getInt(json, "frames", out frames);
        TangibleData.getInt(json, "sets", out sets);
        TangibleData.getString(json, "tag", out tag);
    }
}
