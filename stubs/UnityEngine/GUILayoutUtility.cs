// Stand-in for Unity's UnityEngine.GUILayoutUtility: nothing is laid out, so the last rect is empty.
namespace UnityEngine
{
	public class GUILayoutUtility
	{
		public static Rect GetLastRect() { return new Rect(); }
	}
}
