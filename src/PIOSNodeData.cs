/*
 * Builds a node tangible from JSON. For both inputs and outputs it reads a names array plus
 * matching tooltip, icon and position lists. An optional colour object replaces the default white.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// A PIOS node: its behaviour, colour and named input/output links (placeables point at it with structNodeGUID)
/// </summary>
[Factory("Tangibles", "structNode")]
public class PIOSNodeData : TangibleData
{
    public string[] inputs;
    public string[] inputTooltips;
    public string[] inputIcons;
    public Vector2[] inputPositions;

    public string[] outputs;
    public string[] outputTooltips;
    public string[] outputIcons;
    public Vector2[] outputPositions;

    public Color color = Color.white;

    public PIOSNodeData(JsonData json) : base(json)
    {
        // The prefix picks the keys, e.g. "input" reads "inputs", "inputTooltips", "inputIcons"
        // and "inputPositions".
        getLinks(json, "input", out inputs, out inputTooltips, out inputIcons, out inputPositions);
        getLinks(json, "output", out outputs, out outputTooltips, out outputIcons, out outputPositions);

        if (json.Contains("color") && json["color"].IsObject)
        {
            // Each channel is read with 1 as its fallback. Alpha is never set, so it stays 1 from
            // the white default.
            getFloat(json["color"], "r", out color.r, 1f);
            getFloat(json["color"], "g", out color.g, 1f);
            getFloat(json["color"], "b", out color.b, 1f);
        }
    }

    static void getLinks(JsonData json, string prefix, out string[] names, out string[] tooltips, out string[] icons, out Vector2[] positions)
    {
        getStringArray(json, prefix + "s", out names);
        // The names array fixes the length of all four arrays; entries beyond it in the other
        // lists are never read.
        tooltips = new string[names.Length];
        icons = new string[names.Length];
        positions = new Vector2[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // Tooltips and icons are empty strings when their list is absent; positions keep the
            // default (0, 0).
            tooltips[i] = icons[i] = string.Empty;
            if (json.Contains(prefix + "Tooltips")) getString(json[prefix + "Tooltips"], i, out tooltips[i]);
            if (json.Contains(prefix + "Icons")) getString(json[prefix + "Icons"], i, out icons[i]);
            if (json.Contains(prefix + "Positions")) getVector2(json[prefix + "Positions"], i, out positions[i]);
        }
    }
}
