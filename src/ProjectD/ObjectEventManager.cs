using System;
using System.Collections.Generic;
using UnityEngine;
namespace Telreto.ProjectD {
	/// <summary>
	/// Object event의 관리자.
	/// </summary>
	public class ObjectEventManager : BehaviourSingleton<ObjectEventManager> {
		#region Subclasses
		// 시스템 범위의 이벤트 핸들러 자료구조.
		private class SystemEventTable : Dictionary <Type, Delegate> {
		}

		/// <summary>
		/// 이벤트 핸들러
		/// </summary>
		public delegate void EventDelegate <T> (T e) where T : ObjectEvent;
		#endregion

		#region Human-readable definition in Editor
		#endregion

		#region Public serialized variables
		#endregion

		#region Public non-serialized variables
		#endregion

		#region Internal non-serialized variables
		// 중앙 집중식 이벤트 핸들러의 싱글턴 인스턴스 참조.
		private SystemEventTable _totalEventDelegates = new SystemEventTable();
		// 이벤트가 발생되기 전 넣어두는 큐.
		private Queue <ObjectEvent> _postEventQueue = new Queue <ObjectEvent>();
		#endregion

		#region Intialization
		#endregion

		/// <summary>
		/// Initialize() 뒤에 Unity의 라이프 사이클 상 Awake()로 시작되어 아직 Start() 전인 시점에 호출된다. (do not call base._OnAwake())
		/// 주요 가정: 
		/// commonly essential Unity engine API is available.
		/// 유니티 엔진의 API에 대한 사용이 가능합니다.
		/// commonly essential singletons are available.
		/// 유니티 엔진의 싱글톤에 대한 사용이 가능합니다.
		/// </summary>
		protected override void _OnAwake() {
			_RegisterPrerequisiteBehaviour();
		}

		/// <summary>
		/// OnDestroy() Unity 호출초기에 호출된다. (do not call base._OnDestroy())
		/// </summary>
		protected override void _OnDestroy() {
			_UnregisterPrerequisiteBehaviour();
		}

		#region Implementation
		/// <summary>
		/// 이벤트 핸들러를 등록하는 메서드.
		/// </summary>
		public static void RegisterEvent <T> (EventDelegate <T> newEventDelegate) where T : ObjectEvent {
			// Registration does not check IsInstanceQuitting, so during shutdown the getter can
			// return null here.
			BehaviourSingleton<ObjectEventManager>.Instance._RegisterEvent(newEventDelegate);
		}

		/// <summary>
		/// 이벤트 핸들러를 등록을 해제하는 메서드.
		/// </summary>
		public static void UnregisterEvent <T> (EventDelegate <T> delEventDelegate) where T : ObjectEvent {
			if (BehaviourSingleton<ObjectEventManager>.IsInstanceQuitting()) return;
			BehaviourSingleton<ObjectEventManager>.Instance._UnregisterEvent(delEventDelegate);
		}

		/// <summary>
		/// 인자로 넘어온 이벤트를 중앙 이벤트 관리자로 전파하는 메서드.
		/// </summary>
		public static void RaiseEvent (ObjectEvent baseEvent) {
			if (BehaviourSingleton<ObjectEventManager>.IsInstanceQuitting()) return;
			BehaviourSingleton<ObjectEventManager>.Instance._RaiseEvent(baseEvent);
		}

		/// <summary>
		/// 이벤트 핸들러를 등록하는 메서드.
		/// </summary>
		private void _RegisterEvent <T> (EventDelegate <T> newEventDelegate) where T : ObjectEvent {
			Type eventType = typeof(T);
			Delegate oldEventDelegate;

			// Handlers are keyed by the exact generic type T, so a handler for a base event type
			// lives under the base type's key.
			if (_totalEventDelegates.TryGetValue(eventType, out oldEventDelegate)) {
				// Combine appends, so handlers for one type run in registration order; registering
				// the same delegate twice makes it run twice.
				_totalEventDelegates[eventType] = Delegate.Combine(oldEventDelegate, newEventDelegate);
			}
			else {
				_totalEventDelegates.Add(eventType, newEventDelegate);
			}
		}

		/// <summary>
		/// 이벤트 핸들러를 등록 해제하는 메서드.
		/// </summary>
		private void _UnregisterEvent <T> (EventDelegate <T> delEventDelegate) where T : ObjectEvent {
			Type eventType = typeof(T);
			Delegate curEventDelegate;

			if (_totalEventDelegates.TryGetValue(eventType, out curEventDelegate)) {
				// Remove takes out the last matching occurrence only; a delegate registered twice
				// needs two unregister calls.
				Delegate newEventDelegate = Delegate.Remove(curEventDelegate, delEventDelegate);
				
				// Removing the key once the chain is empty keeps _RaiseEvent from invoking a null
				// entry.
				if (newEventDelegate == null) {
					_totalEventDelegates.Remove(eventType);
				}
				else {
					_totalEventDelegates[eventType] = newEventDelegate;
				}
			}
		}

		/// <summary>
		/// 인자로 넘어온 이벤트를 중앙 이벤트 관리자로 전파하는 메서드.
		/// </summary>
		private void _RaiseEvent (ObjectEvent baseEvent) {
			Type basEventType = baseEvent.GetType();
			// Keys are copied first so a handler that registers or unregisters during dispatch
			// does not change the dictionary under the loop.
			List <Type> totalKeyList = new List <Type>(_totalEventDelegates.Keys);
			
			foreach(Type eventType in totalKeyList) {
				// Dispatch is polymorphic: an event reaches handlers of its own type and of every
				// registered base type, in dictionary key order.
				Delegate eventDelegate;
				if (eventType.IsAssignableFrom(basEventType) && _totalEventDelegates.TryGetValue(eventType, out eventDelegate)) {
					// DynamicInvoke wraps handler exceptions in TargetInvocationException and
					// stops dispatch to the remaining types.
					eventDelegate.DynamicInvoke(new object[]{baseEvent});
				}
			}
		}

		/// <summary>
		/// 이벤트 펌핑 결과를 반환한다.
		/// </summary>
		public bool PumpEvents (int pumpLimitCount) {
			if (_postEventQueue.Count == 0)
				return false;

			// At most pumpLimitCount events fire per call; with 5 queued and a limit of 3, 2 stay
			// queued for the next pump.
			int fireCount = pumpLimitCount;

			if (fireCount > _postEventQueue.Count)
				fireCount = _postEventQueue.Count;

			// The count is fixed before the loop, so events posted by handlers during this pump
			// wait for a later call.
			for (int i = 0; i != fireCount; ++i) {
				ObjectEvent pumpingEvent = _postEventQueue.Dequeue();
				RaiseEvent(pumpingEvent);
			}

			// Returns true whenever the queue was non-empty at entry, even when pumpLimitCount is
			// zero or negative.
			return true;;
		}

		/// <summary>
		/// 후처리할 이벤트를 큐에 삽입한다.
		/// </summary>
		public void PostEvent(ObjectEvent iEvent) {
			_postEventQueue.Enqueue (iEvent);
		}
		#endregion
	}
}
