// Stand-in for Unity's UnityEngine.Mesh: the game only keeps arrays of them.
namespace UnityEngine
{
	public class Mesh : Object
	{
	}
}
