// Stand-in for Unity's UnityEngine.Keyframe (one key of an AnimationCurve).
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
	}
}
