/*
 * A pass-through predictor: Update returns the current position unchanged, and the other methods
 * do nothing.
 */
using UnityEngine;

public class Predictor {

	public Predictor () {
		// do nothing
	}

	public void DrawGizmos () {
	}
	
	public void ReceivePacketUpdate (Vector2 currentPosition, Vector2 newPosition) {

	}

	public Vector2 Update (Vector2 currentPosition) {
		return currentPosition;
	}
}
