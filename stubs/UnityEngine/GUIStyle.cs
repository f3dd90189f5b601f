// Stand-in for Unity's UnityEngine.GUIStyle: keeps its settings, draws nothing.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public TextAnchor alignment;

		// A style named by a string, as Unity finds it in the skin.
		public static implicit operator GUIStyle(string styleName) { return new GUIStyle { name = styleName }; }
	}
}
