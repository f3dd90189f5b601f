// Stand-in for Unity's UnityEngine.Shader: a named shader, nothing compiled.
namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
}
