// Stand-in for Unity's UnityEngine.GUIUtility: control ids, the hot control and the clipboard text.
namespace UnityEngine
{
	public class GUIUtility
	{
		public static int hotControl;
		static int lastControlID;

		// Read and written by name through reflection (ClipboardHelper).
		static string systemCopyBuffer { get; set; } = "";

		public static int GetControlID(int hint, FocusType focus) { return ++lastControlID; }
	}
}
