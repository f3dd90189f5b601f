/// <summary>
/// Noise shapes with None as 0, followed by three Perlin variants and three wave variants.
/// </summary>
public enum LaserNoiseType
{
	None,
	RollingPerlin,
	SlidingPerlin,
	GrowingPerlin,
	Coswave,
	Sinwave,
	Bellwave
}
