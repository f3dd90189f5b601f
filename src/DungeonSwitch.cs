/*
 * Placeable script that, on activation, reads a target tag from its customData and powers the
 * placeable carrying that tag in the same world.
 */
using System;
using UnityEngine;

[FactoryAttribute("Placeables", "DungeonSwitch")]
public class DungeonSwitch : PlaceableScript
{
	private string targetTag = String.Empty;
	public override bool CanActivate()
	{
		return true;
	}

	public override void OnActivate(PlayerEntity activator)
	{
		// Read on every activation, so tag edits take effect at once.
		placeable.customData.get(GameData.TagKey, out targetTag);
		Debug.Log("OnDungeonSwitchActivate: " + targetTag);
		// An empty tag, or a tag with no matching placeable, does nothing.
		if (targetTag != String.Empty)
		{
			Placeable target = placeable.world.placeableLayer.getPlaceableByTag(targetTag);
			if (target != null)
			{
				Debug.Log("OnDungeonSwitchActivate: " + targetTag + " was found");
				target.SetPowered(true);
			}
		}
	}

	public override void OnVisibleUpdate()
	{
		placeable.currentAnimation = placeable.animations["closed"];
	}
	public override void DoCustomEditorUI(Placeable placeable)
	{
		GUILayout.BeginVertical(GUI.skin.box);
		// Makes sure the tag key exists in customData, creating an empty entry when it is absent.
		if (!placeable.customData.get(GameData.TagKey, out targetTag))
		{
			placeable.customData.set(GameData.TagKey, String.Empty);
			targetTag = String.Empty;
		}
		GUILayout.EndVertical();
	}
}
