// Stand-in for Unity's UnityEngine.Debug: messages go to standard output (Log, LogWarning) or standard
// error (LogError, and exceptions thrown by scripts), one WriteLine each, and are handed to Application.logMessageReceived;
// the editor-only line drawing does nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(Text(message)); Application.Logged(Text(message), string.Empty, LogType.Log); }
		public static void LogWarning(object message) { Console.Out.WriteLine(Text(message)); Application.Logged(Text(message), string.Empty, LogType.Warning); }
		public static void LogError(object message) { Console.Error.WriteLine(Text(message)); Application.Logged(Text(message), Environment.StackTrace, LogType.Error); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

		// A script's message or coroutine threw: Unity logs it and carries on.
		internal static void Exception(Exception e) { Console.Error.WriteLine(e.ToString()); Application.Logged(e.GetType().Name + ": " + e.Message, e.StackTrace ?? string.Empty, LogType.Exception); }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
