// Stand-in for Unity's UnityEngine (5.x), part: UnityEngine.Object (identity, "destroyed == null",
// Instantiate, Destroy, DontDestroyOnLoad, FindObjectsOfType).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextInstanceId;

		internal int m_InstanceId;
		internal string m_Name = "";
		internal bool m_IsDestroyed;

		public Object()
		{
			m_InstanceId = ++s_NextInstanceId;
		}

		public string name
		{
			get { return Internal_GetName(); }
			set { Internal_SetName(value); }
		}

		internal virtual string Internal_GetName()
		{
			return m_Name;
		}

		internal virtual void Internal_SetName(string value)
		{
			m_Name = value ?? "";
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if (otherObject == null && other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, otherObject);
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		private static bool CompareBaseObjects(Object a, Object b)
		{
			bool aIsNull = (object)a == null || a.m_IsDestroyed;
			bool bIsNull = (object)b == null || b.m_IsDestroyed;
			if (aIsNull || bIsNull)
				return aIsNull && bIsNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		#region Instantiate
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original);
		}
		#endregion

		#region Destroy
		/// <summary>Destroys the object at the end of the current frame (the next Step's end when called between frames).</summary>
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// <summary>Destroys the object once t seconds of game time have passed, at the end of a frame.</summary>
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null)
				return;
			Engine.Internal_ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null)
				return;
			Engine.Internal_DestroyNow(obj);
		}

		/// <summary>Keeps the object's root GameObject alive through single scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if ((object)go == null)
				return;
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}
		#endregion

		#region Find
		/// <summary>
		/// Live objects of the type on active GameObjects (components and GameObjects), in creation order,
		/// in an array of that type as Unity gives it (so `as GameObject[]` works).
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.Internal_LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					if (!c.m_IsDestroyed && type.IsInstanceOfType(c))
						found.Add(c);
				}
			}
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
		#endregion
	}
}
