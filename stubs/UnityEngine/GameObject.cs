// Stand-in for Unity's UnityEngine (5.x), part: GameObject and Component (hierarchy, components,
// activation, messages).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal Transform m_Transform;
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		internal bool m_PendingActivation;
		internal long m_ActivationStamp;
		private string m_Tag = "Untagged";
		private int m_Layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			m_Name = name ?? "";
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.Internal_RegisterGameObject(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored here, and CompareTag below only compares strings. Unity instead
			// reports an error for a tag that isn't defined in the project's tag settings.
			set { m_Tag = value; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for
			// any other value.
			set { m_Layer = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		#region Activation
		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				}
				return !m_IsDestroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			if (wasActive != activeInHierarchy)
				Engine.Internal_PropagateActivation(this);
		}
		#endregion

		#region Components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds the component (and those its [RequireComponent] names first); on an active live object Awake and OnEnable run before it returns.</summary>
		public Component AddComponent(Type componentType)
		{
			return Internal_AddComponent(componentType, true);
		}

		internal Component Internal_AddComponent(Type componentType, bool addRequired)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: '" + componentType + "' is not a concrete Component type.");
				return null;
			}
			if (componentType == typeof(Transform))
				return m_Transform;
			if (addRequired)
			{
				foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				{
					foreach (Type required in new Type[] { require.m_Type0, require.m_Type1 })
					{
						if (required != null && !required.IsAbstract && GetComponent(required) == null)
							Internal_AddComponent(required, true);
					}
				}
			}
			// There is no check for [DisallowMultipleComponent] here, so a second instance of such
			// a type is still added. Unity refuses to add it.
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			Engine.Internal_ComponentAdded(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_IsDestroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		/// <summary>By the type's class name (short name, as Unity matches it).</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (c.m_IsDestroyed)
					continue;
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					if (t.Name == type)
						return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return ToArray<T>(GetComponents(typeof(T)));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (!c.m_IsDestroyed && type.IsInstanceOfType(c))
					found.Add(c);
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			Component[] found = GetComponentsInChildren(typeof(T), false);
			return found.Length > 0 ? (T)(object)found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return ToArray<T>(GetComponentsInChildren(typeof(T), false));
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return ToArray<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		/// <summary>This object first, then its children depth first; inactive objects only with includeInactive.</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			if (includeInactive || activeInHierarchy)
				CollectInChildren(m_Transform, type, includeInactive, found);
			return found.ToArray();
		}

		private static void CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> found)
		{
			foreach (Component c in t.m_GameObject.m_Components)
			{
				if (!c.m_IsDestroyed && type.IsInstanceOfType(c))
					found.Add(c);
			}
			foreach (Transform child in t.m_Children)
			{
				if (includeInactive || child.m_GameObject.m_ActiveSelf)
					CollectInChildren(child, type, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		/// <summary>This object first, then its parents; only active objects, as in Unity 5.</summary>
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy)
					continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		private static T[] ToArray<T>(Component[] components)
		{
			T[] result = new T[components.Length];
			for (int i = 0; i < components.Length; i++)
				result[i] = (T)(object)components[i];
			return result;
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName)
		{
			Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Messages.Send(this, methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(this, methodName, value, true, options);
		}
		#endregion

		#region Find
		/// <summary>
		/// An active GameObject by name (the first created), or by path "a/b/c" (its first part names any
		/// active object, or a root when the path starts with '/'); null when none.
		/// </summary>
		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in Engine.Internal_LiveObjects())
				{
					if (go.m_Name == name && go.activeInHierarchy)
						return go;
				}
				return null;
			}
			bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
			string path = fromRoot ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? "" : path.Substring(slash + 1);
			foreach (GameObject go in Engine.Internal_LiveObjects())
			{
				if (go.m_Name != first || !go.activeInHierarchy)
					continue;
				if (fromRoot && go.m_Transform.m_Parent != null)
					continue;
				Transform found = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
				if (found != null && found.m_GameObject.activeInHierarchy)
					return found.m_GameObject;
			}
			return null;
		}
		#endregion
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject != null ? m_GameObject.m_Transform : null; }
		}

		internal override string Internal_GetName()
		{
			return m_GameObject != null ? m_GameObject.name : m_Name;
		}

		internal override void Internal_SetName(string value)
		{
			if (m_GameObject != null)
				m_GameObject.name = value;
			else
				m_Name = value;
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren(t, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			m_GameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			m_GameObject.SendMessage(methodName, value);
		}
	}
}
