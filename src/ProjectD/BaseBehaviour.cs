/*
 * Base component that forwards Unity's Awake, OnEnable, OnDisable and OnDestroy to protected
 * virtual hooks and runs a gated start sequence. Behaviours marked as prerequisites start at once;
 * every other one polls each frame in Start until all registered prerequisites report SUCCEEDED,
 * then runs its own _OnStart coroutine. The outcome reaches _OnStartResultReceived, which stores
 * it in _startState and calls the success or failure hook. The prerequisite list and its counter
 * are static, so they span every instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telreto;
using Telreto.MRInspector;
using Telreto.ProjectD;

namespace Telreto.ProjectD
{
	public class BaseBehaviour : MRBehaviour
	{
		public enum StartState
		{
			PROCESSING,
			FAILED,
			SUCCEEDED
		}
		
		protected StartState _startState = StartState.PROCESSING;
		
		private bool _isInitialized = false;
		
		private bool _isPrerequisiteBehaviour = false; // 필요 조건 behaviour이다.
		/// <summary>
		/// Equals the prerequisite count once all were seen started, letting later polls skip the
		/// scan; -1 forces a rescan after a registration.
		/// </summary>
		private static int _startedPrerequisiteCount = 0;
		private static List<BaseBehaviour> _prerequisiteBehaviours = new List<BaseBehaviour>();
		private static object _lock = new object();
		
		
		#region MRInspector
		public override string Represent()
		{
			return _OnRepresent();
		}
		
		protected virtual string _OnRepresent()
		{
			return ToString();
		}
		#endregion // MRInspector
		
		#region Unity default callbacks
		/// <summary>
		/// Public and guarded, so a caller can run _OnInit before Awake; Awake's later call then
		/// does nothing.
		/// </summary>
		public void Init()
		{
			if (_isInitialized)
				return;
			
			_isInitialized = true;
			_OnInit();
		}
		
		protected virtual void _OnInit()
		{
		}
		
		// Unity's Awake callback.
		public virtual void Awake()
		{
			Init();
			_OnAwake();
		}
		
		protected virtual void _OnAwake()
		{
		}
		
		public virtual void OnDestroy()
		{
			_OnDestroy();
		}
		
		protected virtual void _OnDestroy()
		{
		}
		
		public virtual void OnEnable()
		{
			_OnEnable();
		}
		
		public virtual void OnDisable()
		{
			_OnDisable();
		}
		
		protected virtual void _OnEnable()
		{
		}

		protected virtual void _OnDisable()
		{
		}
		#endregion // Unity default callbacks
		
		#region Start behaviour callbacks
		public virtual IEnumerator Start()
		{
			// The flag is read once, so a behaviour must register as a prerequisite before Start
			// runs, e.g. in _OnInit or _OnAwake.
			if (_IsPrerequisiteBehaviour())
			{
				yield return StartCoroutine(_OnStart(_OnStartResultReceived));
			}
			else
			{
				while (_PollPrerequisiteStarting())
				{
					yield return null;
				}
				
				yield return StartCoroutine(_OnStart(_OnStartResultReceived));
			}
		}
		
		protected virtual IEnumerator _OnStart(System.Action<StartState> onResult)
		{
			// The default start succeeds at once and then waits one frame.
			onResult(StartState.SUCCEEDED);

			yield return null;
		}
		
		protected virtual void _OnStartResultReceived(StartState startState)
		{
			_startState = startState;
			
			if (startState == StartState.SUCCEEDED)
			{
				_OnStartSucceeded();
			}
			else
			{
				_OnStartFailed();
			}
		}
		
		protected virtual void _OnStartSucceeded()
		{
		}
		
		protected virtual void _OnStartFailed()
		{
		}
		
		protected bool _IsStarting()
		{
			// FAILED also counts as starting, so a failed prerequisite keeps dependents waiting.
			return (_startState != StartState.SUCCEEDED);
		}

		public StartState CurState { get { return _startState; } }
		
		protected bool _PollPrerequisiteStarting()
		{
			lock (_lock)
			{
				if (_startedPrerequisiteCount != _prerequisiteBehaviours.Count)
				{
					foreach (var eachBehaviour in _prerequisiteBehaviours)
					{
						// One prerequisite still starting makes the caller wait another frame; the
						// counter is left unchanged so the scan repeats.
						if (eachBehaviour._IsStarting() == true)
							return true;
					}
					
					_startedPrerequisiteCount = _prerequisiteBehaviours.Count;
				}

				return false;
			}
		}
		
		protected void _RegisterPrerequisiteBehaviour()
		{
			lock (_lock)
			{
				_prerequisiteBehaviours.Add(this);
				_startedPrerequisiteCount = -1;
	
				_isPrerequisiteBehaviour = true;
			}
		}
		
		protected void _UnregisterPrerequisiteBehaviour()
		{
			lock (_lock)
			{
				_isPrerequisiteBehaviour = false;
				
				// Unregistering leaves the counter as it is.
				_prerequisiteBehaviours.Remove(this);
			}
		}
		
		protected bool _IsPrerequisiteBehaviour()
		{
			lock (_lock)
			{
				return _isPrerequisiteBehaviour;
			}
		}
		#endregion // Start behaviour callbacks
		
		#region Getting Component 
		public T GetOrAddComponent<T>() where T : Component
		{
			return GetOrAddComponent<T>(this);
		}
		
		public static T GetOrAddComponent<T>(MonoBehaviour target) where T : Component
		{
			var comp = target.gameObject.GetComponent<T>();
			if (comp == null)
				return target.gameObject.AddComponent<T>();
			else
				return comp;
		}
		#endregion // Getting Component
		
		public void AsyncRunFunc(System.Action func)
		{
			StartCoroutine(_RunFuncAsCoroutine(func));
		}

		public IEnumerator _RunFuncAsCoroutine(System.Action func)
		{
			// The one-frame wait defers func to the next frame.
			yield return null;
			func();
		}
	}
}
