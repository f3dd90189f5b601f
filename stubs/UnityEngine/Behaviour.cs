// Stand-in for Unity's UnityEngine.Behaviour: a component that can be switched off.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field, so toggling it calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled = true;
	}
}
