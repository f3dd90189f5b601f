/*
 * Decides whether a grid cell gets growth by combining two noise fields built from the same seed.
 * Setup must run before Sample.
 */
using UnityEngine;
using LibNoise;

public class GrowthPattern
{
	private FastNoise bigNoise;
	private FastNoise smallNoise;

	/// <summary>
	/// The big field uses one octave for broad patches, and the small field uses four octaves with
	/// lacunarity 4 for fine detail.
	/// </summary>
	public void Setup(int seed)
	{
		bigNoise = new FastNoise();
		bigNoise.NoiseQuality = LibNoise.NoiseQuality.Low;
		bigNoise.Seed = seed;
		bigNoise.OctaveCount = 1;
		bigNoise.Frequency = 0.05;
		bigNoise.Lacunarity = 2;
		bigNoise.Persistence = 0.5;
		
		smallNoise = new FastNoise();
		smallNoise.NoiseQuality = LibNoise.NoiseQuality.Low;
		smallNoise.Seed = seed;
		smallNoise.OctaveCount = 4;
		smallNoise.Frequency = 0.05;
		smallNoise.Lacunarity = 4;
		smallNoise.Persistence = 0.5;
	}

	/// <summary>
	/// Returns true only when both noise values reach their thresholds; e.g. modifier 2 needs big ≥
	/// 0.02 and small ≥ 0.2, so a larger modifier yields sparser growth.
	/// </summary>
	public bool Sample(int x, int y, float modifier)
	{
		// The small field's coordinates are stretched, 100 times on x and 50 times on y, while the
		// big field is stretched only on y, giving patterns of different scale and shape.
		float smallValue = (float)smallNoise.GetValue((double)x * 100, (double)y * 50, 0);
		float bigValue = (float)bigNoise.GetValue((double)x, (double)y * 10, 0);

		if(bigValue < 0.01f * modifier)
			return false;

		if(smallValue < 0.1f * modifier)
			return false;

		return true;
	}
}
