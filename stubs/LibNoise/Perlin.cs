// Working replacement for LibNoise's Perlin module: fractal gradient noise, the same for the same seed and settings.
using LibNoise.Generator;

namespace LibNoise
{
	public class Perlin
	{
		public int Seed;
		public int OctaveCount = 6;
		public double Frequency = 1;
		public double Lacunarity = 2;
		public double Persistence = 0.5;

		public double GetValue(double x, double y, double z)
		{
			return GradientNoise.Fractal(x, y, z, Seed, OctaveCount, Frequency, Lacunarity, Persistence, NoiseQuality.Standard);
		}
	}
}
