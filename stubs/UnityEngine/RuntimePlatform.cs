// Stand-in for Unity's UnityEngine.RuntimePlatform (the system the player runs on).
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer,
		WindowsPlayer,
		LinuxPlayer
	}
}
