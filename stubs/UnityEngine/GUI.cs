// Stand-in for Unity's UnityEngine.GUI (immediate-mode GUI): draws nothing, controls give back the values passed
// in, windows run their contents. A button is pressed in the OnGUI pass after the start clicks its text
// (FrameLoop.Click); a label's text prints ("gui> TEXT") when it shows and did not show the frame before.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();
		static string nextControlName = "", focusedControl = "";
		internal static string clicked;
		static HashSet<string> shown = new HashSet<string>(), shownBefore = new HashSet<string>();

		public static void Label(Rect position, string text) { Show(text); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) { return Pressed(text); }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return selected; }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DragWindow(Rect position) { }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}

		public static void SetNextControlName(string name) { nextControlName = name; }
		public static void FocusControl(string name) { focusedControl = name; }
		public static string GetNameOfFocusedControl() { return focusedControl; }

		// The first button with the clicked text takes the click.
		internal static bool Pressed(string text)
		{
			if (clicked == null || text != clicked) return false;
			clicked = null;
			return true;
		}

		internal static void Show(string text)
		{
			if (!string.IsNullOrEmpty(text) && shown.Add(text) && !shownBefore.Contains(text)) Console.WriteLine("gui> " + text);
		}

		internal static void EndFrame() { shownBefore = shown; shown = new HashSet<string>(); }
	}
}
