// Stand-in for Unity's UnityEngine (5.x), part: colliders, rigidbodies and Physics.Raycast. The
// engine's frame loop sends OnTriggerEnter/OnTriggerExit for overlapping box colliders (Engine.cs).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		/// <summary>The Rigidbody on this object or the nearest parent.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_Parent)
				{
					Rigidbody body = (Rigidbody)t.m_GameObject.GetComponent(typeof(Rigidbody));
					if ((object)body != null)
						return body;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center = Vector3.zero;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		/// <summary>The axis-aligned box around the collider's eight corners in world space.</summary>
		internal Bounds Internal_WorldBounds()
		{
			Transform t = transform;
			Vector3 half = m_Size * 0.5f;
			Bounds bounds = new Bounds(t.TransformPoint(m_Center - half), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
				bounds.Encapsulate(t.TransformPoint(m_Center + corner));
			}
			return bounds;
		}
	}

	public class Rigidbody : Component
	{
		[SerializeField] private bool m_IsKinematic;

		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] private Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;

		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
	}

	public static class Physics
	{
		/// <summary>Every layer but "Ignore Raycast" (2).</summary>
		private const int DefaultRaycastLayers = -5;

		/// <summary>The nearest enabled box collider on an active object that the ray enters (their world-space boxes).</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			bool hit = false;
			// Unlike Unity, which tests every collider shape and the box as rotated, this stub
			// tests only enabled BoxColliders, against the axis-aligned world box around their
			// corners, so a rotated box is hit over a larger area.
			foreach (BoxCollider collider in Engine.Internal_ActiveColliders())
			{
				if ((DefaultRaycastLayers & (1 << collider.m_GameObject.layer)) == 0)
					continue;
				float distance;
				if (!Enter(ray, collider.Internal_WorldBounds(), out distance) || distance > best)
					continue;
				best = distance;
				hit = true;
				hitInfo.m_Collider = collider;
				hitInfo.m_Point = ray.GetPoint(distance);
			}
			return hit;
		}

		private static bool Enter(Ray ray, Bounds box, out float distance)
		{
			// Starting near at 0 means a ray whose origin is inside a box hits it at distance 0,
			// unlike Unity, which does not detect colliders that contain the ray's origin.
			double near = 0.0, far = double.PositiveInfinity;
			Vector3 lo = box.min, hi = box.max;
			for (int axis = 0; axis < 3; axis++)
			{
				double origin = ray.origin[axis], direction = ray.direction[axis];
				if (Math.Abs(direction) < 1e-12)
				{
					if (origin < lo[axis] || origin > hi[axis])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				double t1 = (lo[axis] - origin) / direction, t2 = (hi[axis] - origin) / direction;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = (float)near;
			return near <= far;
		}
	}
}
