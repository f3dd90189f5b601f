// Stand-in for Unity's UnityEngine.MonoBehaviour: a script whose messages (Awake, Start, Update, ...)
// FrameLoop finds by name, private ones too, and whose coroutines it steps once a frame.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return FrameLoop.StartCoroutine(this, routine); }
	}
}
