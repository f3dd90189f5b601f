// Stand-in for Unity's UnityEngine.Input: key, mouse-button and axis state that the start sets through
// FrameLoop (SetKey, SetMouseButton, SetMousePosition, SetAxis). As in Unity, a press or release counts
// for GetKeyDown/GetKeyUp during the one frame that follows it, and GetKey reads the state at frame start.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly object gate = new object();
		static readonly HashSet<int> held = new HashSet<int>(), pendingDown = new HashSet<int>(), pendingUp = new HashSet<int>();
		static HashSet<int> frameHeld = new HashSet<int>(), frameDown = new HashSet<int>(), frameUp = new HashSet<int>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 mouse;

		public static Vector3 mousePosition { get { lock (gate) return mouse; } }

		public static bool GetKey(KeyCode key) { return frameHeld.Contains(Code(key)); }
		public static bool GetKeyDown(KeyCode key) { return frameDown.Contains(Code(key)); }
		public static bool GetKeyUp(KeyCode key) { return frameUp.Contains(Code(key)); }
		public static bool GetMouseButton(int button) { return frameHeld.Contains(-1 - button); }
		public static bool GetMouseButtonDown(int button) { return frameDown.Contains(-1 - button); }
		public static bool GetMouseButtonUp(int button) { return frameUp.Contains(-1 - button); }
		public static float GetAxis(string axisName) { lock (gate) return axes.TryGetValue(axisName, out float v) ? v : 0f; }

		// Keys are held as their KeyCode number, mouse buttons (also KeyCode.Mouse0...) as -1 - button.
		internal static int Code(KeyCode key) { return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6 ? KeyCode.Mouse0 - key - 1 : (int)key; }
		internal static void Set(int code, bool down)
		{
			lock (gate)
			{
				if (down && held.Add(code)) pendingDown.Add(code);
				else if (!down && held.Remove(code)) pendingUp.Add(code);
			}
		}
		internal static void SetMouse(float x, float y) { lock (gate) mouse = new Vector3(x, y, 0f); }
		internal static void SetAxis(string axisName, float value) { lock (gate) axes[axisName] = value; }

		internal static void BeginFrame()
		{
			lock (gate)
			{
				frameHeld = new HashSet<int>(held);
				frameDown = new HashSet<int>(pendingDown);
				frameUp = new HashSet<int>(pendingUp);
				pendingDown.Clear();
				pendingUp.Clear();
			}
		}

		internal static IEnumerable<int> Released { get { return frameUp; } }
		internal static IEnumerable<int> Pressed { get { return frameDown; } }

		internal static void Clear()
		{
			lock (gate) { held.Clear(); pendingDown.Clear(); pendingUp.Clear(); axes.Clear(); mouse = new Vector3(0f, 0f, 0f); }
			BeginFrame();
		}
	}
}
