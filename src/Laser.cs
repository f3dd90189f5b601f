/*
 * Beam effect that draws colour-animated, noisy segments between consecutive points, plus optional
 * hit effects and an optional beam light. CreateLaser copies the definitions from LaserData and
 * registers the laser with a LaserManager. Positions come from SetPosition or SetLineArray and
 * must be set before ActivateLight. DrawBeams advances its own timeProgress on each call, while
 * DrawHits samples from global time, and removal is only a flag read through IsRemoved.
 */
using System;

using UnityEngine;

public class Laser
{
	private LaserDefinition[] defintions;
	private Vector2[] positions;
	
	private bool _removed = false;

	private bool endHit = false;
	
	private float timeProgress = 0f;

	public DynamicBeamLight CoreLaserLight = null;
	private float lightBrightness;
	private float lightRadius;
	
	private bool visible = true;

    System.Random random = new System.Random();

	public Laser()
	{

	}
	
	public static void Remove(Laser laser)
	{
		laser._removed = true;
	}

	public static bool IsRemoved(Laser laser)
	{
		return laser._removed;
	}
	
	/// <summary>
	/// Returns range.x when both ends are equal and interpolates otherwise, so range (2, 6) with
	/// sample 0.5 gives 4.
	/// </summary>
	public static float GetSampleRangeValue(float sample, Vector2 range)
	{
		if(range.x == range.y)
		{
			return range.x;
		}

		return Mathf.Lerp(range.x, range.y, sample);
	}
	
	public static Laser CreateLaser( LaserData data, LaserManager manager )
	{
		if( data == null || data.laserDefintions == null )
		{
			return null;
		}

		Laser laser = new Laser();

		// The array is copied slot by slot, so later changes to the data's array slots don't reach
		// this laser.
		laser.defintions = new LaserDefinition[data.laserDefintions.Length];

		for( int i = 0; i < laser.defintions.Length; ++i)
		{
			laser.defintions[i] = data.laserDefintions[i];
		}

		manager.AddLaser(laser);

		return laser;
	}

	public void ActivateLight(EdgeDynamicWorld _currworld, float _brightness, float _radius)
	{
		// Needs at least two positions set, because the beam light spans the first two points.
		CoreLaserLight = _currworld.nLighting.CreateBeamLight (positions[0], positions[1], _radius, _brightness);
		lightBrightness = _brightness;
		lightRadius = _radius;
	}

	/// <summary>
	/// Requires an active light. Brightness set here is not what ToggleLightOn restores; that is
	/// the value from ActivateLight.
	/// </summary>
	public void UpdateLight(float _brightness, float _radius)
	{
		CoreLaserLight.brightness = _brightness;
		CoreLaserLight.width = _radius;
	}
	
	public void ToggleLightOn(bool _On)
	{
		if(CoreLaserLight != null)
		{
			if(_On)
			{
				CoreLaserLight.brightness = lightBrightness;
			}
			else
			{
				CoreLaserLight.brightness = 0;
			}
		}
	}

	public void DeactivateLight(EdgeDynamicWorld _currWorld)
	{
		if(CoreLaserLight != null)
		{
			_currWorld.nLighting.RemoveLightSource (CoreLaserLight);
			CoreLaserLight = null;
		}
	}

    public void SetVisible(bool visible)
    {
        this.visible = visible;

		// Hiding also darkens the light, but showing the laser again doesn't relight it; that
		// takes ToggleLightOn(true).
		if(!visible)
		{
			ToggleLightOn(false);
		}
    }

	public void SetEndHit(bool visible)
	{
		endHit = visible;
	}

	public void SetPosition(float startx, float starty, float endx, float endy)
	{
		// Allocates a fresh two-point array and moves an active light to match.
		positions = new Vector2[2];
		positions[0] = new Vector2(startx, starty);
		positions[1] = new Vector2(endx, endy);
		
		if(CoreLaserLight != null)
		{
			CoreLaserLight.Position = positions[0];
			CoreLaserLight.end = positions[1];
		}
	}

	public void SetLineArray(Vector2[] positions)
	{
		// Keeps the caller's array reference, so changes to that array show in later draws; the
		// light is not moved.
		this.positions = positions;
	}
	
	public void DrawBeams()
	{
        if (!visible) return;

        for (int d = 0; d < defintions.Length; d++)
        {

            // Definitions marked requireHit are skipped until SetEndHit(true) is called.
            if (defintions[d].requireHit == true && endHit == false)
            {
                continue;
            }

            float sample = timeProgress * defintions[d].sampleRate;

            // Looping definitions swing back and forth, while non-looping ones hold at the end.
            // With rate 2, length 1 and timeProgress 0.75, the raw 1.5 becomes 0.5 when looping
            // and 1 otherwise.
            if (defintions[d].loop)
            {
                sample = Mathf.PingPong(sample, defintions[d].sampleLength) / defintions[d].sampleLength;
            }
            else
            {
                sample = (Mathf.Clamp(sample, 0f, defintions[d].sampleLength)) / defintions[d].sampleLength;
            }
		
            // The colour is lerped from start to end by the normalized sample.
            GL.Color(Color.Lerp(defintions[d].startColor, defintions[d].endColor, sample));

            if (positions != null)
            {
                // Each consecutive pair of points is one segment, so n points draw n − 1 beams.
                for (int i = 0; i < positions.Length - 1; ++i)
                {
                    Vector2 start = positions[i];
                    Vector2 end = positions[i + 1];

				    LaserRenderer.DrawBeam(
					    GetSampleRangeValue(sample, defintions[d].widthRange),
					    start.x, start.y, end.x, end.y,
					    defintions[d].noiseType,
					    GetSampleRangeValue(sample, defintions[d].noiseOffsetRange),
					    GetSampleRangeValue(sample, defintions[d].noiseSampleScaleRange),
					    GetSampleRangeValue(sample, defintions[d].noiseMagnitudeRange),
					    GetSampleRangeValue(sample, defintions[d].noiseSpeedRange));
                }
            }
        }
		
		// timeProgress advances only when drawing happens, so a hidden laser's animation pauses.
		timeProgress += Time.deltaTime;
	}
	
	public void DrawHits()
	{
        if (!visible) return;

        for (int d = 0; d < defintions.Length; d++)
        {

            // Hits use Time.time with Repeat, a sawtooth that restarts at 0, and ignore
            // requireHit; endHit is passed to DrawHit instead.
            float sample = (Time.time) * defintions[d].sampleRate;

            if (defintions[d].loop)
            {
                sample = Mathf.Repeat(sample, defintions[d].sampleLength) / defintions[d].sampleLength;
            }
            else
            {
                sample = (Mathf.Clamp(sample, 0f, defintions[d].sampleLength)) / defintions[d].sampleLength;
            }
		
            if (positions != null)
            {
                for (int i = 0; i < positions.Length - 1; ++i)
                {
                    Vector2 start = positions[i];
                    Vector2 end = positions[i + 1];

                    LaserRenderer.DrawHit(GetSampleRangeValue(sample, defintions[d].hitWidthRange),
					        start.x,
					        start.y,
					        end.x,
					        end.y,
					        endHit, random);
                }
            }
        }
	}
}
