// Stand-in for Unity's UnityEngine (5.x), part: the engine itself (object registry, lifecycle, frame
// loop, coroutine scheduler, deferred destroys, scene loads, triggers, input) and its control surface.
//
// UnityEngine.StandIn.Engine is what the host and the tests drive:
//   Reset()                               forget every object (destroyed silently, no OnDestroy), all scheduled
//                                         work, time, frame count, input, prefab/asset caches, the scene builder
//   SceneBuilder                          Action<string>: builds the named scene's objects (called by every load)
//   LoadSceneNow(name[, additive])        load a scene at once (the host's first scene); the game's own loads
//                                         (SceneManager/Application) happen at the end of the frame
//   Step()                                one frame of FrameTime (1/30 s) x Time.timeScale: posted work, Start,
//                                         triggers, Update, Invoke, coroutines, LateUpdate, OnGUI, then destroys and loads
//   RunFrames(n), Run(seconds of game time), RunUntil(condition, maxFrames), RunUntilIdle(minFrames, maxFrames)
//   PressKey(KeyCode), HoldKey(KeyCode, frames), SetTouches(params Touch[]), SetMouse(Vector3, bool)
//   GUI.Controls, GUI.Press(text, nth)     the OnGUI controls drawn last frame; a press for the next one
//   SendApplicationPause(bool), SendApplicationQuit(), QuitRequested (set by Application.Quit)
//   Post(Action), TrackRequest(Task, Action)   for stand-ins that do work off the frame loop (HTTP)
//   PersistentDataPath, ResourcesPath   settings that Reset keeps
//   FindActiveForInput(name), Errors, Exceptions
// A run repeats exactly: time only moves by Step, and HTTP results are applied at the start of a frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Advertisements;

namespace UnityEngine.StandIn
{
	public static class Engine
	{
		/// <summary>The unscaled length of one frame.</summary>
		public const float FrameTime = 1f / 30f;

		/// <summary>How long RunUntilIdle waits for the requests in flight.</summary>
		private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

		internal enum WaitKind
		{
			None,
			Frame,
			Seconds,
			Condition,
			Coroutine
		}

		private sealed class Invocation
		{
			public MonoBehaviour Target;
			public string MethodName;
			public double Due;
		}

		private sealed class PendingLoad
		{
			public string Name;
			public bool Additive;
			public AsyncOperation Operation;
		}

		// Objects and scheduled work.
		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<Invocation> s_Invokes = new List<Invocation>();
		private static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
		private static readonly List<PendingLoad> s_Loads = new List<PendingLoad>();
		private static readonly List<AsyncOperation> s_OperationsToFinish = new List<AsyncOperation>();
		private static readonly List<GameObject> s_PendingActivation = new List<GameObject>();
		internal static readonly List<Camera> s_Cameras = new List<Camera>();
		internal static readonly List<BoxCollider> s_Colliders = new List<BoxCollider>();
		private static Dictionary<(int, int), KeyValuePair<BoxCollider, BoxCollider>> s_TriggerPairs = new Dictionary<(int, int), KeyValuePair<BoxCollider, BoxCollider>>();
		private static bool s_ObjectsDirty;
		private static int s_DeferDepth;
		internal static int s_AssetBuildDepth;
		private static long s_ActivationCounter;
		private static bool s_InStep;

		// Work finished off the frame loop.
		private static readonly object s_PostLock = new object();
		private static readonly ConcurrentQueue<KeyValuePair<int, Action>> s_Posted = new ConcurrentQueue<KeyValuePair<int, Action>>();
		private static int s_Generation;
		private static int s_RequestsRunning;

		// Time.
		internal static double s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_LevelLoadTime;
		internal static int s_FrameCount;
		internal static float s_TimeScale = 1f;
		internal static string s_LoadedLevelName = "";

		// Input.
		internal static HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> s_KeysHeldBefore = new HashSet<KeyCode>();
		internal static bool s_MouseHeld, s_MouseHeldBefore;
		internal static Vector3 s_MousePosition;
		internal static Touch[] s_Touches = new Touch[0];
		private static readonly List<List<Action>> s_InputScript = new List<List<Action>>();

		private static readonly List<string> s_Errors = new List<string>();
		private static readonly List<Exception> s_Exceptions = new List<Exception>();
		private static string s_PersistentDataPath;
		private static string s_ResourcesPath;

		#region Settings
		/// <summary>Builds the named scene's objects; every scene load calls it (after a single load's clean-up).</summary>
		public static Action<string> SceneBuilder { get; set; }

		/// <summary>Application.persistentDataPath (created when set); by default a folder under the temp folder.</summary>
		public static string PersistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
					PersistentDataPath = Path.Combine(Path.GetTempPath(), "ProjectD", "files");
				return s_PersistentDataPath;
			}
			set
			{
				s_PersistentDataPath = Path.GetFullPath(value);
				Directory.CreateDirectory(s_PersistentDataPath);
			}
		}

		/// <summary>The folder Resources.Load reads: by default "Resources" beside the running assembly.</summary>
		public static string ResourcesPath
		{
			get { return s_ResourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set
			{
				s_ResourcesPath = value;
				Resources.Internal_Reset();
			}
		}

		/// <summary>Set by Application.Quit; the host then sends OnApplicationQuit and ends.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Every Debug.LogError / LogException message since Reset.</summary>
		public static IReadOnlyList<string> Errors
		{
			get { return s_Errors; }
		}

		/// <summary>Every exception logged (thrown by game code run from the engine) since Reset.</summary>
		public static IReadOnlyList<Exception> Exceptions
		{
			get { return s_Exceptions; }
		}
		#endregion

		#region Reset
		/// <summary>
		/// Starts clean: every object is dropped as destroyed (no OnDisable/OnDestroy, as when a process ends),
		/// scheduled work, time, frame count, input, caches and the scene builder are forgotten.
		/// PersistentDataPath and ResourcesPath are kept.
		/// </summary>
		public static void Reset()
		{
			lock (s_PostLock)
			{
				s_Generation++;
				s_RequestsRunning = 0;
				KeyValuePair<int, Action> ignored;
				while (s_Posted.TryDequeue(out ignored))
				{
				}
			}
			foreach (GameObject go in s_Objects)
			{
				go.m_IsDestroyed = true;
				foreach (Component c in go.m_Components)
					c.m_IsDestroyed = true;
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_StartQueue.Clear();
			foreach (Coroutine co in s_Coroutines)
				co.m_Stopped = true;
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
			s_Loads.Clear();
			s_OperationsToFinish.Clear();
			s_PendingActivation.Clear();
			s_Cameras.Clear();
			s_Colliders.Clear();
			s_TriggerPairs.Clear();
			s_ObjectsDirty = false;
			s_DeferDepth = 0;
			s_AssetBuildDepth = 0;
			s_InStep = false;

			s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_LevelLoadTime = 0;
			s_FrameCount = 0;
			s_TimeScale = 1f;
			s_LoadedLevelName = "";

			s_KeysHeld.Clear();
			GUI.ResetControls();
			s_KeysHeldBefore.Clear();
			s_MouseHeld = s_MouseHeldBefore = false;
			s_MousePosition = Vector3.zero;
			s_Touches = new Touch[0];
			s_InputScript.Clear();

			s_Errors.Clear();
			s_Exceptions.Clear();
			SceneBuilder = null;
			QuitRequested = false;

			Resources.Internal_Reset();
			PlayerPrefs.Internal_Reset();
			Social.Internal_Reset();
			Advertisement.Internal_Reset();
			Application.Internal_Reset();
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Random.InitState(0);
		}
		#endregion

		#region Frames
		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			if (s_InStep)
				throw new InvalidOperationException("Engine.Step can't be called from inside a frame.");
			s_InStep = true;
			try
			{
				s_FrameCount++;
				s_UnscaledDeltaTime = FrameTime;
				s_DeltaTime = (double)FrameTime * s_TimeScale;
				s_UnscaledTime += s_UnscaledDeltaTime;
				s_Time += s_DeltaTime;

				ApplyInput();
				RunPosted();
				foreach (AsyncOperation operation in s_OperationsToFinish)
				{
					operation.m_Progress = 1f;
					operation.m_IsDone = true;
				}
				s_OperationsToFinish.Clear();

				RunStarts();
				CheckTriggers();
				RunUpdates(set => set.Update);
				RunInvokes();
				RunCoroutines();
				RunUpdates(set => set.LateUpdate);
				GUI.BeginPass();
				RunUpdates(set => set.OnGUI);
				EndOfFrame();
			}
			finally
			{
				s_InStep = false;
			}
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				Step();
		}

		/// <summary>
		/// Runs frames until that many seconds of game time have passed (counted in unscaled time while
		/// Time.timeScale is 0, so a paused game still moves on); returns the frames run.
		/// </summary>
		public static int Run(float seconds)
		{
			double passed = 0.0;
			int frames = 0;
			while (passed + 1e-6 < seconds)
			{
				// As in RunUntilIdle: a request's result arrives on a frame that doesn't depend on the network.
				if (Volatile.Read(ref s_RequestsRunning) > 0)
					WaitForRequests();
				Step();
				frames++;
				passed += s_TimeScale > 0f ? s_DeltaTime : s_UnscaledDeltaTime;
			}
			return frames;
		}

		/// <summary>Steps until the condition holds (checked before each frame); false if maxFrames ran first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				Step();
			}
			return condition();
		}

		/// <summary>
		/// Runs at least minFrames frames, then more until the game is idle: no scene load pending and no HTTP
		/// request in flight. While a request is in flight, frames wait for it (real time, up to
		/// RequestTimeout) instead of running, so the frame its result arrives on doesn't depend on the
		/// network. Returns false if maxFrames ran (or a request timed out) before the game was idle.
		/// </summary>
		public static bool RunUntilIdle(int minFrames = 3, int maxFrames = 900)
		{
			int frames = 0;
			for (; frames < minFrames; frames++)
				Step();
			while (frames < maxFrames)
			{
				if (Volatile.Read(ref s_RequestsRunning) > 0 && !WaitForRequests())
					return false;
				if (!IsBusy)
					return true;
				Step();
				frames++;
			}
			return !IsBusy;
		}

		/// <summary>
		/// A scene load waiting for the end of a frame or an async load not yet done, or an HTTP request (WWW,
		/// or any tracked by TrackRequest) whose result hasn't been applied yet.
		/// </summary>
		private static bool IsBusy
		{
			get { return s_Loads.Count > 0 || s_OperationsToFinish.Count > 0 || Volatile.Read(ref s_RequestsRunning) > 0 || s_Posted.Count > 0; }
		}

		/// <summary>Blocks (without running frames) until no tracked request is still running; false after RequestTimeout.</summary>
		private static bool WaitForRequests()
		{
			DateTime end = DateTime.UtcNow + RequestTimeout;
			while (Volatile.Read(ref s_RequestsRunning) > 0)
			{
				if (DateTime.UtcNow > end)
					return false;
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Update or LateUpdate: to every enabled behaviour that has had its Start.</summary>
		private static void RunUpdates(Func<Messages.MessageSet, MethodInfo> pick)
		{
			foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
			{
				MethodInfo method = pick(behaviour.Internal_Messages);
				if (method != null && behaviour.m_EnableSent && behaviour.m_StartCalled && !behaviour.m_IsDestroyed)
					Messages.Invoke(behaviour, method);
			}
		}

		private static void RunStarts()
		{
			for (int round = 0; round < 100 && s_StartQueue.Count > 0; round++)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour behaviour in batch)
				{
					behaviour.m_StartQueued = false;
					if (behaviour.m_IsDestroyed || behaviour.m_StartCalled || !behaviour.m_EnableSent)
						continue;
					behaviour.m_StartCalled = true;
					MethodInfo start = behaviour.Internal_Messages.Start;
					if (start == null)
						continue;
					object result;
					if (Messages.TryInvoke(behaviour, start, null, out result) && result is IEnumerator)
						Internal_StartCoroutine(behaviour, (IEnumerator)result, null);
				}
			}
		}

		private static void RunInvokes()
		{
			foreach (Invocation invocation in s_Invokes.ToArray())
			{
				if (invocation.Due > s_Time + 1e-9)
					continue;
				s_Invokes.Remove(invocation);
				MonoBehaviour target = invocation.Target;
				if (target.m_IsDestroyed)
					continue;
				MethodInfo method = Messages.Find(target.GetType(), invocation.MethodName, null, false);
				if (method == null)
					Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + invocation.MethodName + " couldn't be called.");
				else
					Messages.Invoke(target, method);
			}
		}

		private static void EndOfFrame()
		{
			foreach (KeyValuePair<Object, double> entry in s_Destroys.ToArray())
			{
				if (entry.Value > s_Time + 1e-9)
					continue;
				s_Destroys.Remove(entry);
				Internal_DestroyNow(entry.Key);
			}
			if (s_Loads.Count > 0)
			{
				PendingLoad[] loads = s_Loads.ToArray();
				s_Loads.Clear();
				foreach (PendingLoad load in loads)
				{
					PerformLoad(load.Name, load.Additive);
					if (load.Operation != null)
					{
						load.Operation.m_Progress = 0.9f;
						s_OperationsToFinish.Add(load.Operation);
					}
				}
			}
			s_Coroutines.RemoveAll(c => c.m_Finished || c.m_Stopped);
			RemoveDestroyed();
		}

		/// <summary>Drops destroyed objects and components from the registry's lists (after a destroy marked them).</summary>
		private static void RemoveDestroyed()
		{
			if (!s_ObjectsDirty)
				return;
			s_Objects.RemoveAll(go => go.m_IsDestroyed);
			s_Behaviours.RemoveAll(b => b.m_IsDestroyed);
			s_Colliders.RemoveAll(c => c.m_IsDestroyed);
			s_Cameras.RemoveAll(c => c.m_IsDestroyed);
			s_ObjectsDirty = false;
		}
		#endregion

		#region Objects and lifecycle
		internal static void Internal_RegisterGameObject(GameObject go)
		{
			if (s_AssetBuildDepth > 0)
			{
				go.m_IsAsset = true;
				return;
			}
			s_Objects.Add(go);
			go.m_ActivationStamp = ++s_ActivationCounter;
		}

		/// <summary>The live scene objects in creation order (don't change the list while walking it).</summary>
		internal static List<GameObject> Internal_LiveObjects()
		{
			RemoveDestroyed();
			return s_Objects;
		}

		/// <summary>The live root objects in creation order.</summary>
		private static GameObject[] RootObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in Internal_LiveObjects())
			{
				if (go.m_Transform.m_Parent == null)
					roots.Add(go);
			}
			return roots.ToArray();
		}

		/// <summary>
		/// The active object with that name that was activated (created or switched on) last, the deepest one
		/// on a tie: what a tap on that name would most likely mean. Null if none.
		/// </summary>
		public static GameObject FindActiveForInput(string name)
		{
			GameObject best = null;
			int bestDepth = -1;
			foreach (GameObject go in Internal_LiveObjects())
			{
				if (go.m_Name != name || !go.activeInHierarchy)
					continue;
				int depth = 0;
				for (Transform t = go.m_Transform.m_Parent; t != null; t = t.m_Parent)
					depth++;
				if (best == null || go.m_ActivationStamp > best.m_ActivationStamp || (go.m_ActivationStamp == best.m_ActivationStamp && depth > bestDepth))
				{
					best = go;
					bestDepth = depth;
				}
			}
			return best;
		}

		internal static void Internal_ComponentAdded(Component component)
		{
			if (component.m_GameObject.m_IsAsset)
				return;
			if (component is BoxCollider)
				s_Colliders.Add((BoxCollider)component);
			if (component is Camera)
				s_Cameras.Add((Camera)component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null)
			{
				s_Behaviours.Add(behaviour);
				Internal_RefreshBehaviour(behaviour);
			}
		}

		/// <summary>
		/// Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's activity and its enabled
		/// flag. While objects are being built (scene builder, Instantiate) Awake and OnEnable wait until the
		/// build ends.
		/// </summary>
		internal static void Internal_RefreshBehaviour(MonoBehaviour behaviour)
		{
			GameObject go = behaviour.m_GameObject;
			if (go == null || go.m_IsAsset || behaviour.m_IsDestroyed)
				return;
			bool active = go.activeInHierarchy;
			if (!active || !behaviour.m_Enabled)
			{
				if (behaviour.m_EnableSent)
				{
					behaviour.m_EnableSent = false;
					Call(behaviour, behaviour.Internal_Messages.OnDisable);
				}
				if (!active || behaviour.m_AwakeCalled)
					return;
			}
			if (s_DeferDepth > 0)
			{
				if (!go.m_PendingActivation)
				{
					go.m_PendingActivation = true;
					s_PendingActivation.Add(go);
				}
				return;
			}
			if (!behaviour.m_AwakeCalled)
			{
				behaviour.m_AwakeCalled = true;
				Call(behaviour, behaviour.Internal_Messages.Awake);
				if (behaviour.m_IsDestroyed || !go.activeInHierarchy)
					return;
			}
			if (behaviour.m_Enabled && !behaviour.m_EnableSent)
			{
				behaviour.m_EnableSent = true;
				Call(behaviour, behaviour.Internal_Messages.OnEnable);
				if (!behaviour.m_StartCalled && !behaviour.m_StartQueued)
				{
					behaviour.m_StartQueued = true;
					s_StartQueue.Add(behaviour);
				}
			}
		}

		private static void Call(MonoBehaviour behaviour, MethodInfo method)
		{
			if (method != null)
				Messages.Invoke(behaviour, method);
		}

		/// <summary>After an object's activeInHierarchy changed: OnEnable/OnDisable (Awake on first activation) down its subtree.</summary>
		internal static void Internal_PropagateActivation(GameObject go)
		{
			if (go.m_IsAsset || go.m_IsDestroyed)
				return;
			Propagate(go.m_Transform, go.activeInHierarchy);
		}

		private static void Propagate(Transform t, bool active)
		{
			GameObject go = t.m_GameObject;
			if (active)
				go.m_ActivationStamp = ++s_ActivationCounter;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour == null)
					continue;
				if (!active)
					Internal_StopCoroutines(behaviour, co => true);
				Internal_RefreshBehaviour(behaviour);
			}
			foreach (Transform child in t.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf && child.m_Parent == t)
					Propagate(child, active);
			}
		}

		/// <summary>Holds Awake/OnEnable of objects built until the matching EndBuild (nested builds wait for the outer one).</summary>
		internal static void Internal_BeginBuild()
		{
			s_DeferDepth++;
		}

		internal static void Internal_EndBuild()
		{
			if (--s_DeferDepth > 0)
				return;
			while (s_PendingActivation.Count > 0)
			{
				GameObject[] pending = s_PendingActivation.ToArray();
				s_PendingActivation.Clear();
				foreach (GameObject go in pending)
				{
					go.m_PendingActivation = false;
					if (go.m_IsDestroyed)
						continue;
					foreach (Component c in go.m_Components.ToArray())
					{
						if (c is MonoBehaviour)
							Internal_RefreshBehaviour((MonoBehaviour)c);
					}
				}
			}
		}

		internal static void Internal_ScheduleDestroy(Object obj, float t)
		{
			s_Destroys.Add(new KeyValuePair<Object, double>(obj, s_Time + Math.Max(0f, t)));
		}

		internal static void Internal_DestroyNow(Object obj)
		{
			if (obj.m_IsDestroyed)
				return;
			Component asComponent = obj as Component;
			if ((obj is GameObject && ((GameObject)obj).m_IsAsset) || ((object)asComponent != null && asComponent.m_GameObject != null && asComponent.m_GameObject.m_IsAsset))
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component component = obj as Component;
			if ((object)component != null)
			{
				DestroyComponent(component);
				return;
			}
			obj.m_IsDestroyed = true;
		}

		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectSubtree(go.m_Transform, all);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour behaviour = c as MonoBehaviour;
					if ((object)behaviour != null && behaviour.m_EnableSent)
					{
						behaviour.m_EnableSent = false;
						Call(behaviour, behaviour.Internal_Messages.OnDisable);
					}
				}
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour behaviour = c as MonoBehaviour;
					if ((object)behaviour != null && behaviour.m_AwakeCalled && !behaviour.m_IsDestroyed)
						Call(behaviour, behaviour.Internal_Messages.OnDestroy);
				}
			}
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null)
				parent.m_Children.Remove(go.m_Transform);
			go.m_Transform.m_Parent = null;
			foreach (GameObject g in all)
			{
				g.m_IsDestroyed = true;
				foreach (Component c in g.m_Components)
				{
					c.m_IsDestroyed = true;
					if (c is MonoBehaviour)
						Internal_StopCoroutines((MonoBehaviour)c, co => true);
				}
			}
			s_ObjectsDirty = true;
		}

		private static void CollectSubtree(Transform t, List<GameObject> all)
		{
			all.Add(t.m_GameObject);
			foreach (Transform child in t.m_Children.ToArray())
				CollectSubtree(child, all);
		}

		private static void DestroyComponent(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if ((object)behaviour != null)
			{
				if (behaviour.m_EnableSent)
				{
					behaviour.m_EnableSent = false;
					Call(behaviour, behaviour.Internal_Messages.OnDisable);
				}
				if (behaviour.m_AwakeCalled)
					Call(behaviour, behaviour.Internal_Messages.OnDestroy);
				Internal_StopCoroutines(behaviour, co => true);
			}
			component.m_IsDestroyed = true;
			if (component.m_GameObject != null)
				component.m_GameObject.m_Components.Remove(component);
			s_ObjectsDirty = true;
		}
		#endregion

		#region Coroutines and Invoke
		internal static Coroutine Internal_StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_IsDestroyed || owner.m_GameObject == null || owner.m_GameObject.m_IsAsset || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine();
			coroutine.m_Owner = owner;
			coroutine.m_Routine = routine;
			coroutine.m_MethodName = methodName;
			s_Coroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void Internal_StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine coroutine in s_Coroutines)
			{
				if (coroutine.m_Owner == (object)owner && !coroutine.m_Finished && match(coroutine))
					coroutine.m_Stopped = true;
			}
		}

		/// <summary>Runs the coroutine to its next wait; a finished coroutine resumes those that waited on it at once.</summary>
		private static void Advance(Coroutine coroutine)
		{
			while (true)
			{
				if (coroutine.m_Stopped || coroutine.m_Finished)
					return;
				object current;
				try
				{
					if (!coroutine.m_Routine.MoveNext())
					{
						Finish(coroutine);
						return;
					}
					current = coroutine.m_Routine.Current;
				}
				catch (Exception e)
				{
					// As in Unity the coroutine ends there, and one waiting on it waits on.
					Debug.LogException(e);
					coroutine.m_Stopped = true;
					return;
				}
				if (coroutine.m_Stopped)
					return;
				coroutine.m_ResumeFrame = s_FrameCount + 1;
				if (current == null)
				{
					coroutine.m_Wait = WaitKind.Frame;
					return;
				}
				WaitForSeconds seconds = current as WaitForSeconds;
				if (seconds != null)
				{
					coroutine.m_Wait = WaitKind.Seconds;
					coroutine.m_ResumeTime = s_Time + seconds.m_Seconds;
					return;
				}
				Coroutine other = current as Coroutine;
				if (other == null && current is IEnumerator)
				{
					other = Internal_StartCoroutine(coroutine.m_Owner, (IEnumerator)current, null);
					if (other == null)
					{
						coroutine.m_Wait = WaitKind.Frame;
						return;
					}
				}
				if (other != null)
				{
					if (other.m_Finished)
						continue;
					if (other.m_Waiters == null)
						other.m_Waiters = new List<Coroutine>();
					other.m_Waiters.Add(coroutine);
					coroutine.m_Wait = WaitKind.Coroutine;
					return;
				}
				WWW www = current as WWW;
				if (www != null)
				{
					coroutine.m_Wait = WaitKind.Condition;
					coroutine.m_Condition = () => www.isDone;
					return;
				}
				AsyncOperation operation = current as AsyncOperation;
				if (operation != null)
				{
					coroutine.m_Wait = WaitKind.Condition;
					coroutine.m_Condition = () => operation.isDone;
					return;
				}
				coroutine.m_Wait = WaitKind.Frame;
				return;
			}
		}

		private static void Finish(Coroutine coroutine)
		{
			coroutine.m_Finished = true;
			if (coroutine.m_Waiters == null)
				return;
			List<Coroutine> waiters = coroutine.m_Waiters;
			coroutine.m_Waiters = null;
			foreach (Coroutine waiter in waiters)
			{
				if (waiter.m_Wait == WaitKind.Coroutine && !waiter.m_Stopped && !waiter.m_Finished)
				{
					waiter.m_Wait = WaitKind.None;
					Advance(waiter);
				}
			}
		}

		private static void RunCoroutines()
		{
			foreach (Coroutine coroutine in s_Coroutines.ToArray())
			{
				if (coroutine.m_Stopped || coroutine.m_Finished || s_FrameCount < coroutine.m_ResumeFrame)
					continue;
				bool resume;
				switch (coroutine.m_Wait)
				{
					case WaitKind.Frame:
						resume = true;
						break;
					case WaitKind.Seconds:
						resume = s_Time + 1e-9 >= coroutine.m_ResumeTime;
						break;
					case WaitKind.Condition:
						resume = coroutine.m_Condition();
						break;
					default:
						resume = false;
						break;
				}
				if (!resume)
					continue;
				coroutine.m_Wait = WaitKind.None;
				coroutine.m_Condition = null;
				Advance(coroutine);
			}
		}

		internal static void Internal_Invoke(MonoBehaviour target, string methodName, float time)
		{
			s_Invokes.Add(new Invocation { Target = target, MethodName = methodName, Due = s_Time + Math.Max(0f, time) });
		}
		#endregion

		#region Scenes
		internal static AsyncOperation Internal_RequestLoad(string name, bool additive, bool async)
		{
			PendingLoad load = new PendingLoad { Name = name, Additive = additive };
			if (async)
				load.Operation = new AsyncOperation();
			s_Loads.Add(load);
			return load.Operation;
		}

		/// <summary>Loads a scene at once (the host's first scene; the game's own loads wait for the end of the frame).</summary>
		public static void LoadSceneNow(string name, bool additive = false)
		{
			PerformLoad(name, additive);
		}

		private static void PerformLoad(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject root in RootObjects())
				{
					if (!root.m_DontDestroyOnLoad)
						Internal_DestroyNow(root);
				}
				s_LoadedLevelName = name;
				s_LevelLoadTime = s_Time;
			}
			if (SceneBuilder == null)
			{
				Debug.LogError("No scene builder is registered; scene '" + name + "' has no objects.");
				return;
			}
			Internal_BeginBuild();
			try
			{
				SceneBuilder(name);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				Internal_EndBuild();
			}
		}
		#endregion

		#region Physics
		/// <summary>Enabled box colliders on active objects, as Unity's physics step sees them.</summary>
		internal static List<BoxCollider> Internal_ActiveColliders()
		{
			List<BoxCollider> active = new List<BoxCollider>();
			foreach (BoxCollider collider in s_Colliders)
			{
				if (!collider.m_IsDestroyed && collider.enabled && collider.m_GameObject.activeInHierarchy)
					active.Add(collider);
			}
			return active;
		}

		/// <summary>
		/// OnTriggerEnter/Exit between overlapping box colliders where at least one is a trigger and at least
		/// one has a Rigidbody. As in Unity, a collider that is disabled, deactivated or destroyed leaves
		/// without OnTriggerExit.
		/// </summary>
		private static void CheckTriggers()
		{
			if (s_Colliders.Count == 0 && s_TriggerPairs.Count == 0)
				return;
			List<BoxCollider> active = Internal_ActiveColliders();
			Bounds[] bounds = new Bounds[active.Count];
			Rigidbody[] bodies = new Rigidbody[active.Count];
			for (int i = 0; i < active.Count; i++)
			{
				bounds[i] = active[i].Internal_WorldBounds();
				bodies[i] = active[i].attachedRigidbody;
			}
			Dictionary<(int, int), KeyValuePair<BoxCollider, BoxCollider>> now = new Dictionary<(int, int), KeyValuePair<BoxCollider, BoxCollider>>();
			for (int i = 0; i < active.Count; i++)
			{
				for (int j = i + 1; j < active.Count; j++)
				{
					BoxCollider a = active[i], b = active[j];
					if (a.m_GameObject == (object)b.m_GameObject || (!a.isTrigger && !b.isTrigger))
						continue;
					if ((object)bodies[i] == null && (object)bodies[j] == null)
						continue;
					if ((object)bodies[i] != null && (object)bodies[i] == bodies[j])
						continue;
					if (!bounds[i].Intersects(bounds[j]))
						continue;
					(int, int) key = a.m_InstanceId < b.m_InstanceId ? (a.m_InstanceId, b.m_InstanceId) : (b.m_InstanceId, a.m_InstanceId);
					now[key] = new KeyValuePair<BoxCollider, BoxCollider>(a, b);
				}
			}
			Dictionary<(int, int), KeyValuePair<BoxCollider, BoxCollider>> before = s_TriggerPairs;
			s_TriggerPairs = now;
			foreach (KeyValuePair<(int, int), KeyValuePair<BoxCollider, BoxCollider>> pair in before)
			{
				if (now.ContainsKey(pair.Key))
					continue;
				BoxCollider a = pair.Value.Key, b = pair.Value.Value;
				if (active.Contains(a) && active.Contains(b))
					SendTrigger(a, b, false);
			}
			foreach (KeyValuePair<(int, int), KeyValuePair<BoxCollider, BoxCollider>> pair in now)
			{
				if (!before.ContainsKey(pair.Key))
					SendTrigger(pair.Value.Key, pair.Value.Value, true);
			}
		}

		private static void SendTrigger(BoxCollider a, BoxCollider b, bool enter)
		{
			SendTriggerTo(a.m_GameObject, b, enter);
			Rigidbody body = a.attachedRigidbody;
			if ((object)body != null && body.m_GameObject != (object)a.m_GameObject)
				SendTriggerTo(body.m_GameObject, b, enter);
			if (b.m_IsDestroyed || !b.m_GameObject.activeInHierarchy)
				return;
			SendTriggerTo(b.m_GameObject, a, enter);
			body = b.attachedRigidbody;
			if ((object)body != null && body.m_GameObject != (object)b.m_GameObject)
				SendTriggerTo(body.m_GameObject, a, enter);
		}

		/// <summary>Trigger messages reach disabled behaviours too, as in Unity.</summary>
		private static void SendTriggerTo(GameObject go, Collider other, bool enter)
		{
			if (go.m_IsDestroyed || !go.activeInHierarchy)
				return;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if ((object)behaviour == null || behaviour.m_IsDestroyed)
					continue;
				MethodInfo method = enter ? behaviour.Internal_Messages.OnTriggerEnter : behaviour.Internal_Messages.OnTriggerExit;
				if (method != null)
					Messages.Invoke(behaviour, method, method.GetParameters().Length == 1 ? new object[] { other } : null);
			}
		}
		#endregion

		#region Input
		private static List<Action> InputFrame(int offset)
		{
			while (s_InputScript.Count <= offset)
				s_InputScript.Add(new List<Action>());
			return s_InputScript[offset];
		}

		private static void ApplyInput()
		{
			s_KeysHeldBefore = new HashSet<KeyCode>(s_KeysHeld);
			s_MouseHeldBefore = s_MouseHeld;
			if (s_InputScript.Count == 0)
				return;
			List<Action> frame = s_InputScript[0];
			s_InputScript.RemoveAt(0);
			foreach (Action action in frame)
				action();
		}

		/// <summary>The key is held (GetKeyDown, GetKey) in the next frame and let go in the one after.</summary>
		public static void PressKey(KeyCode key)
		{
			HoldKey(key, 1);
		}

		/// <summary>The key is held (GetKey) from the next frame on, for that many frames.</summary>
		public static void HoldKey(KeyCode key, int frames)
		{
			InputFrame(0).Add(() => s_KeysHeld.Add(key));
			InputFrame(Math.Max(1, frames)).Add(() => s_KeysHeld.Remove(key));
		}

		/// <summary>The touches Input reports from the next frame on, until changed.</summary>
		public static void SetTouches(params Touch[] touches)
		{
			Touch[] copy = (Touch[])touches.Clone();
			InputFrame(0).Add(() => s_Touches = copy);
		}

		/// <summary>The mouse position and whether button 0 is held, from the next frame on.</summary>
		public static void SetMouse(Vector3 position, bool buttonHeld)
		{
			InputFrame(0).Add(() =>
			{
				s_MousePosition = position;
				s_MouseHeld = buttonHeld;
			});
		}
		#endregion

		#region Application messages
		/// <summary>Sends OnApplicationPause(paused) to every awake behaviour on an active object.</summary>
		public static void SendApplicationPause(bool paused)
		{
			SendToAll(set => set.OnApplicationPause, new object[] { paused });
		}

		/// <summary>Sends OnApplicationQuit to every awake behaviour on an active object.</summary>
		public static void SendApplicationQuit()
		{
			SendToAll(set => set.OnApplicationQuit, null);
		}

		private static void SendToAll(Func<Messages.MessageSet, MethodInfo> pick, object[] args)
		{
			foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
			{
				if (behaviour.m_IsDestroyed || !behaviour.m_AwakeCalled || !behaviour.m_GameObject.activeInHierarchy)
					continue;
				MethodInfo method = pick(behaviour.Internal_Messages);
				if (method != null)
					Messages.Invoke(behaviour, method, args);
			}
		}
		#endregion

		#region Work off the frame loop
		/// <summary>Runs the action on the frame loop, at the start of the next frame (callable from any thread).</summary>
		public static void Post(Action action)
		{
			lock (s_PostLock)
				s_Posted.Enqueue(new KeyValuePair<int, Action>(s_Generation, action));
		}

		/// <summary>
		/// Counts the task as a request in flight (the game is busy) until it ends; then onFinished runs on the
		/// frame loop at the start of the next frame. Work left from before a Reset is dropped.
		/// </summary>
		public static void TrackRequest(Task task, Action onFinished)
		{
			int generation;
			lock (s_PostLock)
			{
				generation = s_Generation;
				s_RequestsRunning++;
			}
			task.ContinueWith(t =>
			{
				lock (s_PostLock)
				{
					if (generation != s_Generation)
						return;
					s_Posted.Enqueue(new KeyValuePair<int, Action>(generation, onFinished));
					s_RequestsRunning--;
				}
			}, TaskScheduler.Default);
		}

		private static void RunPosted()
		{
			int count = s_Posted.Count;
			KeyValuePair<int, Action> item;
			for (int i = 0; i < count && s_Posted.TryDequeue(out item); i++)
			{
				if (item.Key != s_Generation)
					continue;
				try
				{
					item.Value();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		#endregion

		#region Logging
		internal static void Internal_RecordError(string message, Exception exception)
		{
			s_Errors.Add(message);
			if (exception != null)
				s_Exceptions.Add(exception);
		}
		#endregion
	}
}
