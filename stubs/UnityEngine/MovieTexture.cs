// Stand-in for Unity's UnityEngine.MovieTexture: a video that plays nothing.
namespace UnityEngine
{
	public class MovieTexture : Texture
	{
		public void Play() { }
	}
}
