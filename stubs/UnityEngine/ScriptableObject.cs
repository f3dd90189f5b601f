// Stand-in for Unity's UnityEngine.ScriptableObject (a data asset; Resources.Load fills one from JSON).
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
