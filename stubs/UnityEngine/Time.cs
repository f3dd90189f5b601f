// Stand-in for Unity's UnityEngine.Time: the clock of FrameLoop. Inside FixedUpdate, time and deltaTime
// are the fixed step's, as in Unity.
namespace UnityEngine
{
	public static class Time
	{
		internal static float frameTime, frameDelta, fixedTime;
		internal static bool inFixedStep;

		public static float time { get { return inFixedStep ? fixedTime : frameTime; } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}
}
