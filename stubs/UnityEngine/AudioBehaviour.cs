// Stand-in for Unity's UnityEngine.AudioBehaviour (base of the audio components).
namespace UnityEngine
{
	public class AudioBehaviour : Behaviour
	{
	}
}
