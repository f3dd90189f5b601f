// Stand-in for Unity's UnityEngine.Coroutine: a running coroutine; FrameLoop resumes it once a frame
// after Update, when what it last yielded is done.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitingFor;
		internal float resumeAt;
		internal int yieldFrame;
		internal bool done;
	}
}
