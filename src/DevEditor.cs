/*
 * Debug tool that paints terrain each update: releasing the right trigger toggles foreground or
 * background painting, Alt and Control step through terrain types, and holding the left trigger
 * writes the chosen type at the owner's target position.
 */
using UnityEngine;

/// <summary>
/// Really simple and dirty world editor for debug.
/// </summary>
[Factory("Tools", "DevEditor")]
public class DevEditor : Tool
{
	private bool wasRightTrigger;
	private bool foregroundMode = true;

	private TerrainType terrainType = TerrainType.Dirt;


	public override void OnEquip()
	{

	}

	public override void OnUnequip()
	{
		toolRenderer.clear();
	}

	public override void OnUpdate()
	{
		// Toggle mod
		if (!owner.RightTriggerDown && wasRightTrigger)
			foregroundMode = !foregroundMode;

		// Cycle through terrain types
		if (Input.GetKeyUp(KeyCode.LeftAlt))
			terrainType = (TerrainType)Mathf.Repeat((float)terrainType + 1, 76);
		// Both branches wrap with Mathf.Repeat into 0..75, so stepping up from 75 gives 0 and
		// stepping down from 0 gives 75.
		if (Input.GetKeyUp(KeyCode.LeftControl))
			terrainType = (TerrainType)Mathf.Repeat((float)terrainType - 1, 76);

		if (owner.LeftTriggerDown)
		{
			Vector2 position = owner.GetTargetPosition();

			if (foregroundMode)
				owner.EOSWorld.SetForeground((int)position.x, (int)position.y, terrainType, false);
			else
				owner.EOSWorld.SetBackground((int)position.x, (int)position.y, terrainType, false);
		}

		// Stored last so the next update can detect the trigger's release.
		wasRightTrigger = owner.RightTriggerDown;
	}

}
