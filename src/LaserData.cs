/*
 * Laser tangible that reads a JSON array of beam definitions, building one LaserDefinition per
 * element through getLaserDefinition.
 */
using System;
using UnityEngine;
using LitJson;

[Factory("Tangibles", "laser")]
public class LaserData : TangibleData
{	
	/// <summary>
	/// Starts as an empty array, so a missing or non-array key yields no definitions rather than
	/// null.
	/// </summary>
	public LaserDefinition[] laserDefintions = new LaserDefinition[0];

	public LaserData(JsonData data) : base(data)
	{
		if (data.Contains("laserDefintions") && data["laserDefintions"].IsArray)
		{
			JsonData tmpData = data["laserDefintions"];
			laserDefintions = new LaserDefinition[tmpData.Count];

			for(int i = 0; i < laserDefintions.Length; ++i)
			{
				laserDefintions[i] = getLaserDefinition(tmpData[i]);
			}
		}
	}	

	/// <summary>
	/// The JSON keys differ from the field names: laserNoiseType fills noiseType, laserWidthRange
	/// fills widthRange, laserHitWidthRange fills hitWidthRange, laserSampleRate fills sampleRate
	/// and laserProgressLength fills sampleLength. The range, colour and flag values then drive
	/// Laser's DrawBeams and DrawHits.
	/// </summary>
	public static LaserDefinition getLaserDefinition(JsonData data)
	{
		LaserDefinition def = new LaserDefinition();

		getEnum<LaserNoiseType>(data, "laserNoiseType", out def.noiseType);
		getVector2(data, "noiseOffsetRange", out def.noiseOffsetRange);
		getVector2(data, "noiseMagnitudeRange", out def.noiseMagnitudeRange);
		getVector2(data, "noiseSpeedRange", out def.noiseSpeedRange);
		getVector2(data, "noiseSampleScaleRange", out def.noiseSampleScaleRange);
		getVector2(data, "laserWidthRange", out def.widthRange);
		getVector2(data, "laserHitWidthRange", out def.hitWidthRange);
		getColor32(data, "laserStartColor", out def.startColor);
		getColor32(data, "laserEndColor", out def.endColor);
		getFloat(data, "laserSampleRate", out def.sampleRate);
		getFloat(data, "laserProgressLength", out def.sampleLength);
		getBoolean(data, "laserRequireHit", out def.requireHit);
		getBoolean(data, "laserLoop", out def.loop);
		
		return def;
	}
}
