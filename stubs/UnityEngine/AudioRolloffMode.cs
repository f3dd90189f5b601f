// Stand-in for Unity's UnityEngine.AudioRolloffMode (how a sound fades with distance; kept only).
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear
	}
}
