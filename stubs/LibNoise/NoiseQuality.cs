// Stand-in for LibNoise's LibNoise.NoiseQuality: how smoothly the noise blends between lattice points.
namespace LibNoise
{
	public enum NoiseQuality
	{
		Standard, // quintic blend
		Low       // cubic blend
	}
}
