// Stand-in for Unity's UnityEngine.Graphics: draws nothing.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}
}
