// animations a Humanoid holds (Humanoid.cs)
public static class PlayerAnimations
{
	public const string Idle      = "stand";
	public const string Run       = "walk";
	/// <summary>
	/// SkidRight reuses the run animation name, so skidding plays walk.
	/// </summary>
	public const string SkidRight = "walk";
	public const string Jump      = "boost";
	public const string Fall      = "fly";
	/// <summary>
	/// Falling and flying share one animation name.
	/// </summary>
	public const string Flying    = "fly";
	public const string Dead      = "dead";
}
