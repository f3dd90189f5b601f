/*
 * Groups a callback with a Vector2 position and a ushort world ID.
 */
using UnityEngine;

public struct WarpEvent
{
	public onCallback callback;
	public Vector2 position;
	public ushort worldID;
}
