// Stand-in for Unity's UnityEngine.FilterMode (how a texture is sampled; kept only).
namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear
	}
}
