// Stand-in for Unity's UnityEngine.GUILayout (auto-layout GUI): draws nothing; buttons and labels act as GUI's
// (an image button by its texture's name, a button in the label style shows as a label), fields, sliders and
// toggles give back the values passed in, windows run their contents.
namespace UnityEngine
{
	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Show(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { if (style.name == "label") GUI.Show(text); return GUI.Pressed(text); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUI.Pressed((image != null ? image.name : null) ?? ""); }
		/// <summary>
		/// Text fields, text areas, toggles and sliders return their input unchanged, where in
		/// Unity typing, a click or a drag changes the value returned.
		/// </summary>
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		/// <summary>
		/// The function runs once for each call and no window is drawn or dragged, where Unity
		/// calls it for each GUI event the window gets.
		/// </summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			func(id);
			return screenRect;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption MinWidth(float width) { return new GUILayoutOption("MinWidth", width); }
		public static GUILayoutOption MaxWidth(float width) { return new GUILayoutOption("MaxWidth", width); }
		public static GUILayoutOption MinHeight(float height) { return new GUILayoutOption("MinHeight", height); }
	}
}
