// Stand-in for Unity's UnityEngine (5.x), part: Object.Instantiate (deep copy of a hierarchy with the
// serialized fields of its components, references inside the copy pointing into the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// Copies a GameObject hierarchy, or just the serialized fields of any other Object, by
	/// reflection. Instantiate holds an engine build while CopyObject creates each object and
	/// component and records every original-to-copy pair in a map keyed by reference. Only once the
	/// whole tree exists are the serialized fields copied, so CloneValue can point a reference to
	/// anything inside the tree at its copy, while references outside it stay shared. Awake and
	/// OnEnable of the new behaviours wait until the outermost build ends, after their fields are
	/// filled. Nested arrays, lists and class values deeper than MaxDepth become null.
	/// </summary>
	internal static class Cloner
	{
		private const int MaxDepth = 10;

		/// <summary>A root copy at the original's world position and rotation, with its local scale.</summary>
		public static Object Instantiate(Object original)
		{
			if ((object)original == null || original.m_IsDestroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceRoot = original as GameObject;
			if ((object)sourceRoot == null && original is Component)
				sourceRoot = ((Component)original).m_GameObject;
			if ((object)sourceRoot == null)
				return CloneAsset(original);

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> components = new List<KeyValuePair<Component, Component>>();
			GameObject copyRoot;
			Engine.Internal_BeginBuild();
			try
			{
				copyRoot = CopyObject(sourceRoot, map, components);
				copyRoot.m_Name = sourceRoot.m_Name + "(Clone)";
				copyRoot.m_Transform.m_LocalPosition = sourceRoot.m_Transform.position;
				copyRoot.m_Transform.m_LocalRotation = sourceRoot.m_Transform.rotation;
				foreach (KeyValuePair<Component, Component> pair in components)
					CopySerializedFields(pair.Key, pair.Value, pair.Key.GetType(), typeof(Component), map, 0);
			}
			finally
			{
				Engine.Internal_EndBuild();
			}
			object result;
			return map.TryGetValue(original, out result) ? (Object)result : copyRoot;
		}

		/// <summary>Builds the copy's objects and components (no lifecycle yet: the caller holds a build).</summary>
		private static GameObject CopyObject(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> components)
		{
			GameObject copy = new GameObject(source.m_Name);
			copy.m_ActiveSelf = source.m_ActiveSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			Transform from = source.m_Transform, to = copy.m_Transform;
			to.m_LocalPosition = from.m_LocalPosition;
			to.m_LocalRotation = from.m_LocalRotation;
			to.m_LocalScale = from.m_LocalScale;
			map[from] = to;
			foreach (Component component in source.m_Components)
			{
				if (component is Transform || component.m_IsDestroyed)
					continue;
				Component added = (Component)Activator.CreateInstance(component.GetType(), true);
				added.m_GameObject = copy;
				if (component is Behaviour)
					((Behaviour)added).m_Enabled = ((Behaviour)component).m_Enabled;
				copy.m_Components.Add(added);
				map[component] = added;
				components.Add(new KeyValuePair<Component, Component>(component, added));
			}
			foreach (Component component in copy.m_Components.ToArray())
			{
				if (!(component is Transform))
					Engine.Internal_ComponentAdded(component);
			}
			foreach (Transform child in from.m_Children)
			{
				GameObject childCopy = CopyObject(child.m_GameObject, map, components);
				childCopy.m_Transform.m_Parent = to;
				to.m_Children.Add(childCopy.m_Transform);
			}
			return copy;
		}

		/// <summary>A copy of an asset that isn't a GameObject (a material, a ScriptableObject...): its serialized fields.</summary>
		private static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			CopySerializedFields(original, copy, original.GetType(), typeof(Object), map, 0);
			copy.m_Name = original.m_Name + "(Clone)";
			return copy;
		}

		private static void CopySerializedFields(object source, object target, Type type, Type stopAt, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour) || t == typeof(Behaviour))
					continue;
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(field))
						field.SetValue(target, CloneValue(field.GetValue(source), map, depth));
				}
			}
		}

		/// <summary>Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized], of a type Unity serializes.</summary>
		private static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(field.FieldType);
		}

		private static bool IsSerializableType(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
				return true;
			if (type.IsArray)
				return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableElement(type.GetGenericArguments()[0]);
			if (type.IsGenericType || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type))
				return false;
			if (type.IsValueType && type.Namespace == "UnityEngine")
				return true;
			return type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace != "System" && !(type.Namespace ?? "").StartsWith("System.", StringComparison.Ordinal);
		}

		private static bool IsSerializableElement(Type type)
		{
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
				return false;
			return IsSerializableType(type);
		}

		private static object CloneValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
				return null;
			Object unityObject = value as Object;
			if ((object)unityObject != null)
			{
				object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string)
				return value;
			if (depth >= MaxDepth)
				return null;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					list.Add(CloneValue(item, map, depth + 1));
				return list;
			}
			if (type.IsValueType && type.Namespace == "UnityEngine")
				return value;
			object instance = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? RuntimeHelpers.GetUninitializedObject(type)
				: Activator.CreateInstance(type, true);
			CopySerializedFields(value, instance, type, typeof(object), map, depth + 1);
			return instance;
		}
	}
}
