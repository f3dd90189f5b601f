// Stand-in for Unity's UnityEngine.TextAnchor (text alignment in a GUIStyle).
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperRight = 2
	}
}
