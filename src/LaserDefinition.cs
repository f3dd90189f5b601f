/*
 * Struct describing a laser, whose Vector2 fields hold ranges for noise offset, magnitude, speed,
 * sample scale, width and hit width, plus start and end Color32 values, a sample rate and length,
 * and loop and requireHit flags.
 */
using UnityEngine;

public struct LaserDefinition
{
	public string uniqueName;

	public LaserNoiseType noiseType;

	public Vector2 noiseOffsetRange;

	public Vector2 noiseMagnitudeRange;

	public Vector2 noiseSpeedRange;

	public Vector2 noiseSampleScaleRange;

	public Vector2 widthRange;

	public Vector2 hitWidthRange;

	public Color32 startColor;

	public Color32 endColor;

	public float sampleRate;

	public float sampleLength;

	public bool loop;

	public bool requireHit;
}
