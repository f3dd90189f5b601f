// Working replacement for LibNoise.Unity's interpolation helpers: the blend curves the noise modules use.
namespace LibNoise.Unity
{
	internal static class Blends
	{
		public static double Curve(double t, NoiseQuality q)
		{
			return q == NoiseQuality.Low ? t * t * (3 - 2 * t) : t * t * t * (t * (t * 6 - 15) + 10);
		}

		public static double Lerp(double a, double b, double t) { return a + (b - a) * t; }
	}
}
