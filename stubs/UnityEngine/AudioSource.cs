// Stand-in for Unity's UnityEngine.AudioSource: keeps its settings; plays nothing, so a sound is over as soon
// as it starts (isPlaying stays false).
namespace UnityEngine
{
	public class AudioSource : AudioBehaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float spatialBlend;
		public float dopplerLevel = 1f;
		public int priority = 128;
		public AudioRolloffMode rolloffMode;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public bool loop;
		public bool playOnAwake = true;

		public bool isPlaying { get { return false; } }
		public float time { get { return 0f; } }

		public void Play() { }
		public void Stop() { }
	}
}
