/// <summary>
/// Particle animation modes: Animate (0) and RandomFrame (1).
/// </summary>
public enum ParticleAnimationType
{
	Animate,
	RandomFrame
}
