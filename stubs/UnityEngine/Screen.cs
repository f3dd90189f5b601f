// Stand-in for Unity's UnityEngine.Screen: the window's size in pixels, set by the start (FrameLoop.SetScreenSize).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 1024;
		public static int height { get; internal set; } = 768;
	}
}
