// Stand-in for Unity's UnityEngine.GUIContent (what a GUI control shows).
namespace UnityEngine
{
	public class GUIContent
	{
	}
}
