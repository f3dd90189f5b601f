// Working replacement for LibNoise's FastNoise module: fractal gradient noise with a chosen blend quality.
using LibNoise.Generator;

namespace LibNoise
{
	public class FastNoise
	{
		public int Seed;
		public int OctaveCount = 6;
		public double Frequency = 1;
		public double Lacunarity = 2;
		public double Persistence = 0.5;
		public NoiseQuality NoiseQuality = NoiseQuality.Standard;

		public double GetValue(double x, double y, double z)
		{
			return GradientNoise.Fractal(x, y, z, Seed, OctaveCount, Frequency, Lacunarity, Persistence, NoiseQuality);
		}
	}
}
