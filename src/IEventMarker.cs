/*
 * Contract giving a marker's Vector2 position and render size, as read by the OnCheckMark
 * callback.
 */
using UnityEngine;

public interface IEventMarker
{
	Vector2 GetPosition();

	float GetRenderSize();
}
