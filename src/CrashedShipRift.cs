/*
 * A rift behaviour that, on each expiry of a one-second timer, places an explosion-style animation
 * at a random offset of rift.Range from the rift point. It also reports every tile strictly inside
 * that range as scorched.
 */
using System;


[FactoryAttribute("Rifts", "CrashedShipRift")]
public class CrashedShipRift : RiftBehaviour
{
	
	private Timer effectTimer = new Timer(1);
		
	private System.Random random = new System.Random();

	public override void OnUpdate()
	{
		if (effectTimer.expired())
		{
			DoRandomEffect();
			effectTimer.reset();
		}
	}
	
		
	private void DoRandomEffect()
	{
		var effectPoint = new UnityEngine.Vector2(rift.Point.x, rift.Point.y) + (random.Direction() * rift.Range);
	
		// random.Next(1,3) returns 1 or 2, choosing between two animation variants.
		var effect = new AnimationEffect(effectPoint.x, effectPoint.y, f.S.A.jn(-1639524142)+random.Next(1,3)+f.S.A.jn(-1639524151),256, 256, 0.11f, Animation.ToFrom(0,9), false);
		rift.AddEffect(EffectDepth.Last, effect);
	}
	
	public override TileState GetOverrideState(ushort x, ushort y)
	{
		// Compares squared distances to skip a square root. With a range of 5, a tile at distance
		// 4 gives 16 < 25 and is scorched.
		if ((new UnityEngine.Vector2(rift.Point.x, rift.Point.y) - new UnityEngine.Vector2(x,y)).sqrMagnitude < (rift.Range*rift.Range))
		{
			return TileState.Scorched;
		}
		return TileState.None;
	}
}
