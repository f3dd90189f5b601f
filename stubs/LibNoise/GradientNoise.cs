// Working replacement for LibNoise's gradient-noise core (LibNoise.Generator): hashed lattice gradients summed in octaves.
using LibNoise.Unity;

namespace LibNoise.Generator
{
	internal static class GradientNoise
	{
		/// <summary>
		/// These gradients and hash give other values than LibNoise, which uses a table of 256
		/// random vectors.
		/// </summary>
		static readonly double[] grad = {
			1, 1, 0, -1, 1, 0, 1, -1, 0, -1, -1, 0, 1, 0, 1, -1, 0, 1,
			1, 0, -1, -1, 0, -1, 0, 1, 1, 0, -1, 1, 0, 1, -1, 0, -1, -1 };

		static double Dot(int ix, int iy, int iz, int seed, double dx, double dy, double dz)
		{
			unchecked
			{
				uint h = (uint)seed * 0x9E3779B1u ^ (uint)ix * 0x85EBCA77u ^ (uint)iy * 0xC2B2AE3Du ^ (uint)iz * 0x27D4EB2Fu;
				h ^= h >> 15; h *= 0x2C1B3C6Du; h ^= h >> 12; h *= 0x297A2D39u; h ^= h >> 15;
				int g = (int)(h % 12) * 3;
				return grad[g] * dx + grad[g + 1] * dy + grad[g + 2] * dz;
			}
		}

		// One octave: gradient noise in about [-1, 1], zero on lattice points.
		public static double Noise(double x, double y, double z, int seed, NoiseQuality q)
		{
			double fx = System.Math.Floor(x), fy = System.Math.Floor(y), fz = System.Math.Floor(z);
			int x0 = (int)fx, y0 = (int)fy, z0 = (int)fz;
			double dx = x - fx, dy = y - fy, dz = z - fz;
			double u = Blends.Curve(dx, q), v = Blends.Curve(dy, q), w = Blends.Curve(dz, q);
			double a = Blends.Lerp(Dot(x0, y0, z0, seed, dx, dy, dz), Dot(x0 + 1, y0, z0, seed, dx - 1, dy, dz), u);
			double b = Blends.Lerp(Dot(x0, y0 + 1, z0, seed, dx, dy - 1, dz), Dot(x0 + 1, y0 + 1, z0, seed, dx - 1, dy - 1, dz), u);
			double c = Blends.Lerp(Dot(x0, y0, z0 + 1, seed, dx, dy, dz - 1), Dot(x0 + 1, y0, z0 + 1, seed, dx - 1, dy, dz - 1), u);
			double d = Blends.Lerp(Dot(x0, y0 + 1, z0 + 1, seed, dx, dy - 1, dz - 1), Dot(x0 + 1, y0 + 1, z0 + 1, seed, dx - 1, dy - 1, dz - 1), u);
			return Blends.Lerp(Blends.Lerp(a, b, v), Blends.Lerp(c, d, v), w);
		}

		// Octaves summed: each octave at Lacunarity times the frequency and Persistence times the amplitude of the last.
		public static double Fractal(double x, double y, double z, int seed, int octaves, double frequency, double lacunarity, double persistence, NoiseQuality q)
		{
			double sum = 0, amp = 1;
			x *= frequency; y *= frequency; z *= frequency;
			for (int o = 0; o < octaves; o++)
			{
				sum += Noise(x, y, z, seed + o, q) * amp;
				x *= lacunarity; y *= lacunarity; z *= lacunarity;
				amp *= persistence;
			}
			return sum;
		}
	}
}
