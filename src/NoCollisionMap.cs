/*
 * Acts as a collision map that blocks nothing: a trace simply ends at start plus velocity.
 */
using UnityEngine;
using Lidgren.Network;

public class NoCollisionMap : CollisionMap {

	public NoCollisionMap() {
	}

	public override TraceResult trace(float x, float y, float vx, float vy, float objectWidth, float objectHeight, bool ignorePlatform = false, CollisionType placeableMask = CollisionType.None, bool ignoreFormations = true) {
		TraceResult result = new TraceResult ();
		// For example, from (1,2) with velocity (3,-1) the trace ends at (4,1). Other result
		// fields keep their defaults.
		result.pos = new Vector2 (x + vx, y + vy);
		return result;
	}

}
