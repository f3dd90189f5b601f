// Stand-in for Unity's UnityEngine.Texture: an image's size and settings; nothing is drawn.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public FilterMode filterMode = FilterMode.Bilinear;
	}
}
