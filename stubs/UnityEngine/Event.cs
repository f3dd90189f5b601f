// Stand-in for Unity's UnityEngine.Event (the GUI event being handled): a plain holder the run can fill.
namespace UnityEngine
{
	public class Event
	{
		/// <summary>
		/// An event from the start here; in Unity, Event.current is null outside GUI event
		/// handling.
		/// </summary>
		public static Event current = new Event();

		public EventType type = EventType.Layout;
		public Vector2 mousePosition;
		public KeyCode keyCode;

		public EventType GetTypeForControl(int controlID) { return type; }
	}
}
