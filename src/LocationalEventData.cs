/*
 * Event data registered for "local_event" tangibles; all parsing happens in EventData.
 */
using UnityEngine;
using LitJson;

[Factory("Tangibles", "local_event")]
public class LocationalEventData : EventData
{
	public LocationalEventData(JsonData data) : base(data) {
	}
}
