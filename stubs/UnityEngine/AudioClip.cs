// Stand-in for Unity's UnityEngine.AudioClip: a named sound with no samples.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
