// Stand-in for Unity's UnityEngine.EventType (kinds of GUI events), with the old lower-case names.
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyUp = 5,
		Layout = 8,
		mouseDown = MouseDown,
		mouseUp = MouseUp
	}
}
