// Stand-in for Unity's UnityEngine.HideInInspector (hides a field in the editor; no effect here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}
}
