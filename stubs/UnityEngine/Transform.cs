// Stand-in for Unity's UnityEngine.Transform: position and rotation, local to a parent.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// World position and rotation are worked out on each read by going up the parent chain with no
	/// scale at all, unlike Unity, where each parent's scale also moves a child's world position.
	/// </summary>
	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

		public Vector3 position
		{
			get
			{
				if (parentTransform == null) return localPosition;
				Vector3 p = parentTransform.position, r = parentTransform.rotation * localPosition;
				return new Vector3(p.x + r.x, p.y + r.y, p.z + r.z);
			}
			set
			{
				if (parentTransform == null) { localPosition = value; return; }
				Vector3 p = parentTransform.position;
				localPosition = Inverse(parentTransform.rotation) * new Vector3(value.x - p.x, value.y - p.y, value.z - p.z);
			}
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Inverse(parentTransform.rotation) * value; }
		}

		// Setting parent keeps the world position and rotation, as in Unity.
		internal void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 p = position;
			Quaternion r = rotation;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays) { position = p; rotation = r; }
		}

		static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}
	}
}
