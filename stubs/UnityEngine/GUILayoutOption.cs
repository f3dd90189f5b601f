// Stand-in for Unity's UnityEngine.GUILayoutOption: one layout setting (kind and size).
namespace UnityEngine
{
	public class GUILayoutOption
	{
		public readonly string kind;
		public readonly float value;

		internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
	}
}
