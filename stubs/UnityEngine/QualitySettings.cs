// Stand-in for Unity's UnityEngine.QualitySettings: one quality level, kept only.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static string[] names { get { return new[] { "Default" }; } }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
	}
}
