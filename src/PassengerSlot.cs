/*
 * Passenger seat settings: tool permission, a Vector2 offset and an animation name.
 */
using UnityEngine;

//============================================
// passenger slot
//============================================
public struct PassengerSlot
{
	public bool allowTools;
	public Vector2 offset;
	public string animation;
}
