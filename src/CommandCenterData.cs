/*
 * Reads command center settings from JSON: maxsubSystems, a range that is 400 when the key is
 * absent, and the loop sound name that CommandCenter plays. In the overworld, placement is refused
 * with a warning banner when any TransportPad placeable's middle lies within 200 units. Other
 * worlds allow any position.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;


[Factory("Tangibles", "commandCenter")]
public class CommandCenterData : PlaceableData
{
	public float range;
	public int maxSubSystems;

	public string loopSound;

	public CommandCenterData(JsonData data)
		: base(data)
	{
		TangibleData.getInt(data, "maxsubSystems", out maxSubSystems);
		if (!TangibleData.getFloat(data, "range", out range))
			range = 400f;

		TangibleData.getString(data, "loopSound", out loopSound);
	}

	public override bool CanPlace(PlayerEntity placer, EdgeDynamicWorld world, int x, int y)
	{
		if (world == EGame.i.getOverworld())
		{
			var u1 = EGame.i.GetUniversalPlaceables().GetPlaceables("TransportPad");
			List<CommandCenter> u2 = new List<CommandCenter>();
			if (u1 != null)
			{
				for (int i = 0; i < u1.Count; i++)
					u2.Add(u1[i].script as CommandCenter);
			}

			Vector2 point = new Vector2(x, y);
			foreach (CommandCenter center in u2)
			{
				var place = center.placeable;
				Vector2 centerPoint = place.Middle - point;

				// Squared distance is compared with 40000 to skip a square root; a pad 150 units
				// away gives 22500 and blocks placement.
				if (centerPoint.sqrMagnitude < 200f * 200f)
				{
					BannerTextUIAPI.AddWarningBannerText("You are too close to another Command Center. Find a place further away.");
					return false;
				}
			}
		}

		return true;
	}

	protected override ElementLayout _GetToolTip(Item item, bool addIcon)
	{
		var list = base._GetToolTip(item, addIcon);
		list.AddLineBreak();
		list.AddParagraph("Creates an area map for nearby players.", C.GUI.ColorString(59, 255, 69) + "#");
		list.AddLineBreak();
		list.AddParagraph("Limits:", C.GUI.C_RED + "#");
		list.AddParagraph("Drones in Range: ", C.GUI.C_RED + "#");
		return list;
	}
}
