// Stand-in for Unity's UnityEngine.Object (the base of every engine object): a destroyed object
// compares equal to null, Destroy takes effect at the end of the frame (see FrameLoop).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Objects enter a weak table when built or copied, so FindObjectsOfType can list the live ones
	/// without keeping them alive; Instantiate copies game objects and components through
	/// GameObject.Clone and anything else by a shallow member copy.
	/// </summary>
	public class Object
	{
		static readonly ConditionalWeakTable<Object, object> all = new ConditionalWeakTable<Object, object>();

		string objectName;
		internal bool destroyed;

		public Object() { Track(); }
		internal void Track() { all.AddOrUpdate(this, null); }

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if ((object)obj != null) FrameLoop.Destroy(obj, t); }

		// Unity keeps such objects across scene loads; there is only one scene here.
		public static void DontDestroyOnLoad(Object target) { }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			// Inactive objects are not left out here, unlike Unity's FindObjectsOfType, which
			// skips them.
			foreach (KeyValuePair<Object, object> entry in all)
				if (!entry.Key.destroyed && type.IsInstanceOfType(entry.Key) && !(entry.Key is GameObject go && go.isPrefab) && !(entry.Key is Component c && (c.gameObject == null || c.gameObject.isPrefab))) found.Add(entry.Key);
			return found.ToArray();
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static Object Instantiate(Object original)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return go.Clone(null);
			if (original is Component c) return c.gameObject.Clone(null).GetComponent(c.GetType());
			Object copy = (Object)original.MemberwiseClone();
			copy.Track();
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
