// Stand-in for Unity's UnityEngine.Component: something attached to a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }

		internal virtual Component CloneFor(GameObject go)
		{
			// A shallow copy: unlike Unity's Instantiate, references to objects inside the
			// original hierarchy are not remapped to the new copies.
			Component c = (Component)MemberwiseClone();
			c.owner = go;
			c.Track();
			return c;
		}
	}
}
