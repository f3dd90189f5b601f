/*
 * Six steering modes numbered 0 to 5, Pursuit first and Path last.
 */
using UnityEngine;

	public enum SteeringBehaviorState
	{
		Pursuit,
		Evade,
		Alignment,
		Cohesion,
		Wonder,
		Path
	}
