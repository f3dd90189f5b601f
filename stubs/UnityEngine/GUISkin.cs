// Stand-in for Unity's UnityEngine.GUISkin: the styles the game reads and changes.
namespace UnityEngine
{
	public class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle label = new GUIStyle { name = "label" };
	}
}
