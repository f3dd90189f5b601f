// Stand-in for Unity's UnityEngine.HideFlags (editor visibility of an object; kept, has no effect here).
namespace UnityEngine
{
	public enum HideFlags
	{
		None,
		/// <summary>
		/// Value 1 here; in Unity, HideAndDontSave is 61, a combination of flags.
		/// </summary>
		HideAndDontSave
	}
}
