// Stand-in for Unity's UnityEngine.Material: keeps the values it is given, renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public Vector2 mainTextureOffset = Vector2.zero;
		public Vector2 mainTextureScale = Vector2.one;
		public int passCount = 1;
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; mainTexture = source.mainTexture; color = source.color; name = source.name;
			textures = new Dictionary<string, Texture>(source.textures);
			mainTextureOffset = source.mainTextureOffset; mainTextureScale = source.mainTextureScale;
		}
		// Unity once took shader source text here; the stand-in keeps only a shader named by it.
		public Material(string contents) { shader = new Shader { name = contents }; }

		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public void SetPass(int pass) { }
	}
}
