// Stand-in for Unity's UnityEngine.Application. dataPath is the folder the program runs from, which holds
// the game's data (Resources/ and the rest); Quit ends FrameLoop's run after OnApplicationQuit is sent.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;

		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}

		public static void Quit() { FrameLoop.quitRequested = true; }

		// Every message Debug logs, as it is logged, on the thread that logs it.
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void Logged(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null) callback(condition, stackTrace, type);
		}

		// There are no scenes to load: the one scene stays.
		public static AsyncOperation LoadLevelAsync(string levelName) { return new AsyncOperation(); }

		// No browser here: the address it would open is printed.
		public static void OpenURL(string url) { Console.Out.WriteLine(url); }
	}
}
