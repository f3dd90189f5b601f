/*
 * Moves the owner up to nine units along its direction of travel, onto the farthest empty spot
 * found. It plays the teleport animation backwards at the old position and forwards at the new
 * one.
 */
using UnityEngine;

[FactoryAttribute("Actions","TeleportAction")]
public class TeleportAction : Action
{
	public override bool OnActivate()
	{
		// A stationary owner has no direction, so activation fails.
		if(owner.vel == Vector2.zero)
			return false;
		
		float max = 10;
		while(max > 0)
		{
			// Decremented before use, so distances 9 down to 0 are tried in order. The last try,
			// 0, tests the owner's current spot.
			max --;

			Vector2 checkpos = owner.vel.normalized * max;
			Vector2 check = checkpos + owner.pos;
			
			// The position is truncated to int and the size rounded up, so an owner 1.5 units wide
			// checks 2 tiles.
			if(owner.EOSWorld.CheckForEmpty( (int)check.x,(int)check.y, Mathf.CeilToInt(owner.size.x), Mathf.CeilToInt(owner.size.y) ))
			{
				owner.EOSWorld.spriteEffects.addEffect(EffectDepth.Foreground, new AnimationEffect( owner.pos.x + 1,
					owner.pos.y + 1, "TeleportEffect", 128, 128, .1f, new int[]{8,7,6,5,4,3,2,1,0}, false) );
				owner.pos = check;
				owner.EOSWorld.spriteEffects.addEffect(EffectDepth.Foreground, new AnimationEffect( owner.pos.x + 1,
					owner.pos.y + 1, "TeleportEffect", 128, 128, .1f, new int[]{0,1,2,3,4,5,6,7,8}, false) );
				return true;
			}
		}
		

		return false;
	}
}
