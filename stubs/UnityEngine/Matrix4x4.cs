// Stand-in for Unity's UnityEngine.Matrix4x4: only the identity is passed along to drawing, which draws nothing.
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public static Matrix4x4 identity { get { return new Matrix4x4(); } }
	}
}
