// Stand-in for Unity's UnityEngine.Mesh: keeps the vertex data it is given; nothing is uploaded or drawn.
namespace UnityEngine
{
	public class Mesh : Object
	{
		/// <summary>
		/// Reading these gives the stored arrays themselves, while Unity's Mesh returns copies.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color32[] colors32 = new Color32[0];
		public int[] triangles = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0];
			colors32 = new Color32[0]; triangles = new int[0];
		}
	}
}
