// Stand-in for Unity's UnityEngine (5.x), part: Behaviour, MonoBehaviour (lifecycle messages found by
// name, coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		[SerializeField]
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				MonoBehaviour behaviour = this as MonoBehaviour;
				if ((object)behaviour != null)
					Engine.Internal_RefreshBehaviour(behaviour);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_AwakeCalled;
		internal bool m_EnableSent;
		internal bool m_StartCalled;
		internal bool m_StartQueued;
		internal Messages.MessageSet m_Messages;

		internal Messages.MessageSet Internal_Messages
		{
			get
			{
				if (m_Messages == null)
					m_Messages = Messages.For(GetType());
				return m_Messages;
			}
		}

		#region Coroutines
		/// <summary>Runs the routine up to its first yield at once; later steps run on the frame loop.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			return Engine.Internal_StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = Messages.Find(GetType(), methodName, null, false);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object routine;
			if (!Messages.TryInvoke(this, method, null, out routine) || routine == null)
				return null;
			return Engine.Internal_StartCoroutine(this, (IEnumerator)routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.Internal_StopCoroutines(this, c => c.m_Routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.Internal_StopCoroutines(this, c => c == routine);
		}

		/// <summary>Stops the coroutines of this behaviour that StartCoroutine(string) started with that name.</summary>
		public void StopCoroutine(string methodName)
		{
			Engine.Internal_StopCoroutines(this, c => c.m_MethodName == methodName);
		}

		public void StopAllCoroutines()
		{
			Engine.Internal_StopCoroutines(this, c => true);
		}
		#endregion

		#region Invoke
		/// <summary>Calls the named method after time seconds of game time, on the frame loop.</summary>
		public void Invoke(string methodName, float time)
		{
			Engine.Internal_Invoke(this, methodName, time);
		}
		#endregion
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	/// <summary>What StartCoroutine returns; yielding it waits until that coroutine has finished.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Finished;
		internal bool m_Stopped;
		internal List<Coroutine> m_Waiters;
		internal Engine.WaitKind m_Wait;
		internal int m_ResumeFrame;
		internal double m_ResumeTime;
		internal Func<bool> m_Condition;

		internal Coroutine()
		{
		}
	}

	/// <summary>A scene load in progress: isDone (progress 1) turns true on a frame after the load ran.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_Progress; }
		}
	}
}

namespace UnityEngine.StandIn
{
	/// <summary>Finds message methods (Awake, Update, OnTriggerEnter, SendMessage targets...) by name, as Unity does.</summary>
	internal static class Messages
	{
		internal sealed class MessageSet
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
			public MethodInfo OnTriggerEnter, OnTriggerExit, OnApplicationPause, OnApplicationQuit;
		}

		private static readonly Dictionary<Type, MessageSet> s_Sets = new Dictionary<Type, MessageSet>();
		private static readonly Dictionary<(Type, string), List<MethodInfo>> s_Candidates = new Dictionary<(Type, string), List<MethodInfo>>();

		public static MessageSet For(Type type)
		{
			MessageSet set;
			if (s_Sets.TryGetValue(type, out set))
				return set;
			set = new MessageSet
			{
				Awake = Find(type, "Awake", null, false),
				OnEnable = Find(type, "OnEnable", null, false),
				Start = Find(type, "Start", null, false),
				Update = Find(type, "Update", null, false),
				LateUpdate = Find(type, "LateUpdate", null, false),
				OnGUI = Find(type, "OnGUI", null, false),
				OnDisable = Find(type, "OnDisable", null, false),
				OnDestroy = Find(type, "OnDestroy", null, false),
				OnTriggerEnter = FindWithParameter(type, "OnTriggerEnter", typeof(Collider)),
				OnTriggerExit = FindWithParameter(type, "OnTriggerExit", typeof(Collider)),
				OnApplicationPause = FindWithParameter(type, "OnApplicationPause", typeof(bool)),
				OnApplicationQuit = Find(type, "OnApplicationQuit", null, false),
			};
			s_Sets[type] = set;
			return set;
		}

		private static MethodInfo FindWithParameter(Type type, string name, Type parameterType)
		{
			foreach (MethodInfo method in Candidates(type, name))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 0 || (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(parameterType)))
					return method;
			}
			return null;
		}

		/// <summary>
		/// The methods of that name, most-derived declaration first (any access level), stopping at the
		/// engine's own classes.
		/// </summary>
		private static List<MethodInfo> Candidates(Type type, string name)
		{
			List<MethodInfo> list;
			if (s_Candidates.TryGetValue((type, name), out list))
				return list;
			list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == name && !method.IsGenericMethodDefinition && !method.IsAbstract)
						list.Add(method);
				}
			}
			s_Candidates[(type, name)] = list;
			return list;
		}

		/// <summary>
		/// The most-derived method that takes the value (one parameter it fits) or, failing that, none.
		/// </summary>
		public static MethodInfo Find(Type type, string name, object value, bool hasValue)
		{
			List<MethodInfo> candidates = Candidates(type, name);
			if (hasValue)
			{
				foreach (MethodInfo method in candidates)
				{
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
						return method;
				}
			}
			foreach (MethodInfo method in candidates)
			{
				if (method.GetParameters().Length == 0)
					return method;
			}
			return null;
		}

		/// <summary>Calls the method; an exception it throws is logged (as Unity does) and gives false.</summary>
		public static bool TryInvoke(object target, MethodInfo method, object[] args, out object result)
		{
			result = null;
			if (args != null && method.GetParameters().Length == 0)
				args = null;
			try
			{
				result = method.Invoke(target, args);
				return true;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return false;
			}
		}

		public static object Invoke(object target, MethodInfo method, params object[] args)
		{
			object result;
			TryInvoke(target, method, args, out result);
			return result;
		}

		/// <summary>SendMessage: every MonoBehaviour of an active object that has the method, disabled ones included.</summary>
		public static void Send(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			if (go.m_IsDestroyed || !go.activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour == null || behaviour.m_IsDestroyed)
					continue;
				MethodInfo method = Find(behaviour.GetType(), methodName, value, hasValue);
				if (method == null)
					continue;
				received = true;
				Invoke(behaviour, method, method.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
