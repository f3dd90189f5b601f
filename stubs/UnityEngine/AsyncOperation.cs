// Stand-in for Unity's UnityEngine.AsyncOperation: the stand-in does such work at once, so a coroutine
// yielding one resumes on the next frame.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
	}
}
