/*
 * Event data that also reads a celestial body from its JSON. The body is read only when the
 * inherited lifeTime is not -1, and it falls back to NONE when lifeTime is -1 or the field is
 * missing or does not parse.
 */
using System;
using UnityEngine;
using LitJson;


[Factory("Tangibles", "global_event")]
public class GlobalEventData : EventData
{
	public CelestialBody celestialBody;
	
	public GlobalEventData( JsonData data ) : base(data)
	{
		// A lifeTime of -1 skips reading celestialBody and leaves NONE.
		if(!lifeTime.Equals(-1))
		{
			if(!TangibleData.getEnum(data,"celestialBody",out celestialBody))
			   celestialBody = CelestialBody.NONE;
		}
		else
			celestialBody = CelestialBody.NONE;
	}
}
