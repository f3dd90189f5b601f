// Stand-in for Unity's UnityEngine.Texture2D: keeps its size and the pixels it is given (blank at first).
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color32[] pixels;

		internal Texture2D() { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }

		public Color32[] GetPixels32() { return pixels == null ? new Color32[width * height] : (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { pixels = colors; }
		public void Apply() { }
	}
}
