using System.Linq;
using UnityEngine;

public class LineMath {
	public static float DistanceFromRay(Vector2 orgin, Vector2 direction, Vector2 point) {
		// BAD!!! Creates a new vector struct for each point.
		return Mathz.DistanceFromRay(orgin, direction, point);
	}

	/// <summary>
	/// Distance from p to segment v–w. t projects p onto the segment (0 at v, 1 at w) and is
	/// clamped to the ends. v(0,0), w(2,0), p(1,1) gives t=0.5 and a distance of 1.
	/// </summary>
	public static float DistanceFromLine(Vector2 v, Vector2 w, Vector2 p) {
		float lenSquared = (v - w).sqrMagnitude;
		if(lenSquared == 0) {
			return (p-v).magnitude;   // v == w case
		}
		
		float t = Vector2.Dot(p - v, w - v)/lenSquared;
		if(t < 0) {
			// Beyond the 'v' end of the segment
			return (p-v).magnitude;
		}
		else if(t > 1) {
			// Beyond the 'w' end of the segment
			return (p-w).magnitude;
		}

		Vector2 closest = v + t * (w - v);
		return (p - closest).magnitude;  // distance from point to projection
	}
}
