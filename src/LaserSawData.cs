/*
 * Laser saw tool settings, built first by the base constructor and then by four typed reads from
 * JSON; each read is followed by a fixed value that is assigned when the read call returns true.
 */
using UnityEngine;
using LitJson;


[Factory("Tangibles", "LaserSaw")]
public class LaserSawData : ToolData
{
    public int damageApplied;
	public float cutTimer;
	public float length = 10f;
	public int dropMod = 5;
	public string overlayFx = string.Empty;

	public LaserSawData(JsonData json) : base(json)
	{
		if (getInt(json, "damageApplied", out damageApplied))
		{
			damageApplied = 5;
		}
		if (getFloat(json, "length", out length))
		{
			length = 10;
		}
		if (getInt(json, "dropMod", out dropMod))
		{
			dropMod = 0;
		}
		if (getString(json, "overlayFx", out overlayFx))
		{
			overlayFx = "spark";
		}
	}
}
