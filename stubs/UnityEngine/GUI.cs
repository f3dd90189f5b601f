// Stand-in for Unity's UnityEngine.GUI (immediate-mode GUI): draws nothing, buttons are never pressed,
// controls give back the values passed in, windows run their contents.
namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();
		static string nextControlName = "", focusedControl = "";

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static bool Button(Rect position, string text) { return false; }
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
	}
}
