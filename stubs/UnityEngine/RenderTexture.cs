// Stand-in for Unity's UnityEngine.RenderTexture: a render target of a size; nothing is rendered.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture { width = width, height = height }; }
	}
}
