// Stand-in for Unity's UnityEngine.FocusType (whether a GUI control takes keyboard focus).
namespace UnityEngine
{
	public enum FocusType
	{
		Passive = 2
	}
}
