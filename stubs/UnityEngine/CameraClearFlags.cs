// Stand-in for Unity's UnityEngine.CameraClearFlags (what a camera clears before drawing; kept only).
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		/// <summary>
		/// Numbered 0 to 2 here; Unity numbers Skybox 1, SolidColor 2, Nothing 4.
		/// </summary>
		Skybox,
		SolidColor,
		Nothing
	}
}
