// Stand-in for Unity's UnityEngine.GameObject: a named holder of components, always with a Transform.
// A new GameObject joins the scene that FrameLoop runs; prefabs loaded from Resources stay out of it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isPrefab;
		bool active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			Attach(new Transform());
			if (!prefab) FrameLoop.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }

		// An inactive object's scripts are not run, and wake (Awake) only when it is made active, as in Unity.
		public void SetActive(bool value)
		{
			active = value;
			if (activeInHierarchy) Wake();
		}
		internal bool activeInHierarchy { get { return active && !isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		void Wake()
		{
			foreach (Component c in components.ToArray()) if (c is MonoBehaviour mb && !mb.awoken) FrameLoop.Wake(mb);
			foreach (Transform child in transform.children.ToArray()) if (child.gameObject.active) child.gameObject.Wake();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return transform;
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (c is MonoBehaviour mb && !isPrefab) FrameLoop.Added(mb, activeInHierarchy);
			return c;
		}

		void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T found && !c.destroyed) return found;
			return default(T);
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in FrameLoop.objects) if (go.name == name && !go.destroyed) return go;
			return null;
		}

		// Instantiate: a copy of this object, its components (field by field) and its children.
		internal GameObject Clone(Transform parent)
		{
			GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name, false);
			copy.active = active;
			Transform t = copy.transform;
			t.localPosition = transform.localPosition;
			t.localRotation = transform.localRotation;
			if (parent != null) t.SetParent(parent, false);
			List<MonoBehaviour> woken = new List<MonoBehaviour>();
			for (int i = 1; i < components.Count; i++)
			{
				Component c = components[i].CloneFor(copy);
				copy.Attach(c);
				if (c is MonoBehaviour mb) woken.Add(mb);
			}
			foreach (Transform child in transform.children.ToArray()) child.gameObject.Clone(t);
			foreach (MonoBehaviour mb in woken) FrameLoop.Added(mb, copy.activeInHierarchy);
			return copy;
		}
	}
}
