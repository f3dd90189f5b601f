/*
 * Equippable action that fires a grappling line toward the mouse. OnEquip reads the line length,
 * pull acceleration and beam effect from the action's custom data, falling back to defaults of 11,
 * 200 and GrappleBeam. OnActivate then starts the owner's grapple at the first tile hit, or at
 * full length when nothing is hit.
 */
using System;
using UnityEngine;

[FactoryAttribute("Actions", "GrapplingHookAction")]
public class GrapplingHookAction : Action
{
	float grappleLength = 11;
	float grappleAccel = 200;
	string laserFX = string.Empty;

	public override void OnEquip ()
	{
		base.OnEquip ();
		
		actionData.customData.getFloat("grappleLength", out grappleLength, 11);
		actionData.customData.getFloat("grappleAccel", out grappleAccel, 200);

		if(!actionData.customData.getString("laserAmmo", out laserFX, string.Empty))
		{
			laserFX = "GrappleBeam";
		}

		owner.SetGrappleLaser(laserFX);
	}



	public override bool OnActivate ()
	{
		Vector2 dir = (gc.system.WorldMousePosition - owner.pos).normalized;
		Point target = new Point();
		Vector2 laserTarget = dir * grappleLength;
		float a;

		// Any grapple already running is stopped first, so each activation replaces the previous
		// line.
		if(owner.grappleState != GrapplingStates.Off)
		{
			owner.StopGrapple(false);
		}
		
		if(owner.EOSWorld.collisionMap.raycastTest(owner.pos.x + owner.size.x / 2, owner.pos.y + owner.size.y / 2, laserTarget.x, laserTarget.y, true, new CollisionTest(owner.EOSWorld.IsTile), out a, out target))
		{
			// A hit returns tile coordinates, so adding 0.5 aims at the tile's centre; e.g. tile
			// (10, 4) gives (10.5, 4.5).
			laserTarget.x = target.x + 0.5f;
			laserTarget.y = target.y + 0.5f;
		}
		else
		{
			// On a miss the offset is turned into a world point measured from the owner's centre,
			// matching the ray's start.
			laserTarget += owner.pos + owner.size / 2;
		}
		
		owner.StartGrapple(laserTarget, grappleAccel, grappleLength, false);

		return true;
	}
}
