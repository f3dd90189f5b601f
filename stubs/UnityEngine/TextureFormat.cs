// Stand-in for Unity's UnityEngine.TextureFormat (pixel layout of a texture; kept only).
namespace UnityEngine
{
	public enum TextureFormat
	{
		/// <summary>
		/// Value 0 here; Unity gives RGB24 the value 3.
		/// </summary>
		RGB24
	}
}
