using System;
using System.Collections.Generic;
using UnityEngine;
namespace Telreto.ProjectD {
	/// <summary>
	/// WindowEvent의 관리자.
	/// </summary>
	public class WindowEventManager : BehaviourSingleton<WindowEventManager> {
		#region Subclasses
		// 시스템 범위의 이벤트 핸들러 자료구조.
		private class SystemEventTable : Dictionary <Type, Delegate> {
		}

		/// <summary>
		/// 이벤트 핸들러
		/// </summary>
		public delegate void EventDelegate<T>(T e) where T : WindowEvent;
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
		private Queue <WindowEvent> _postEventQueue = new Queue <WindowEvent>();
		#endregion

		#region Intialization
		#endregion

		/// <summary>
		/// Initialize() 뒤에 Unity의 라이프 사이클 상 Awake()로 시작되어 아직 Start() 전인 시점에 호출된다. (do not call base._OnAwake())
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
		public static void RegisterEvent <T> (EventDelegate <T> newEventDelegate) where T : WindowEvent {
			// Registration does not check IsInstanceQuitting, so during shutdown the getter can
			// return null here.
			BehaviourSingleton<WindowEventManager>.Instance._RegisterEvent(newEventDelegate);
		}

		/// <summary>
		/// 이벤트 핸들러를 등록을 해제하는 메서드.
		/// </summary>
		public static void UnregisterEvent <T> (EventDelegate <T> delEventDelegate) where T : WindowEvent {
			if (BehaviourSingleton<WindowEventManager>.IsInstanceQuitting()) return;
			BehaviourSingleton<WindowEventManager>.Instance._UnregisterEvent(delEventDelegate);
		}

		/// <summary>
		/// 인자로 넘어온 이벤트를 중앙 이벤트 관리자로 전파하는 메서드.
		/// </summary>
		public static void RaiseEvent (WindowEvent baseEvent) {
			if (BehaviourSingleton<WindowEventManager>.IsInstanceQuitting()) return;
			BehaviourSingleton<WindowEventManager>.Instance._RaiseEvent(baseEvent);
		}

		/// <summary>
		/// 이벤트 핸들러를 등록하는 메서드.
		/// </summary>
		private void _RegisterEvent <T> (EventDelegate <T> newEventDelegate) where T : WindowEvent {
			Type eventType = typeof(T);
			Delegate oldEventDelegate;

			// Handlers are keyed by the exact generic type T, so a handler for a base window event
			// type lives under that type's key.
			if (_totalEventDelegates.TryGetValue(eventType, out oldEventDelegate)) {
				_totalEventDelegates[eventType] = Delegate.Combine(oldEventDelegate, newEventDelegate);
			}
			else {
				_totalEventDelegates.Add(eventType, newEventDelegate);
			}
		}

		/// <summary>
		/// 이벤트 핸들러를 등록 해제하는 메서드.
		/// </summary>
		private void _UnregisterEvent <T> (EventDelegate <T> delEventDelegate) where T : WindowEvent {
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
		private void _RaiseEvent (WindowEvent baseEvent) {
			Type basEventType = baseEvent.GetType();
			// Keys are copied first so handlers may register or unregister during dispatch without
			// breaking the loop.
			List <Type> totalKeyList = new List <Type>(_totalEventDelegates.Keys);
			
			foreach(Type eventType in totalKeyList) {
				// An event reaches handlers of its own type and of every registered base type.
				if (eventType.IsAssignableFrom(basEventType)) {
					// A throwing handler surfaces as TargetInvocationException and stops dispatch
					// to the remaining types.
					Delegate eventDelegate;
					if (_totalEventDelegates.TryGetValue(eventType, out eventDelegate)) {
						eventDelegate.DynamicInvoke(new object[]{baseEvent});
					}
				}
			}
		}

		/// <summary>
		/// 이벤트 펌핑 결과를 반환한다.
		/// </summary>
		public bool PumpEvents (int pumpLimitCount) {
			if (_postEventQueue.Count == 0)
				return false;

			// At most pumpLimitCount events fire per call; the rest stay queued in FIFO order.
			int fireCount = pumpLimitCount;

			if (fireCount > _postEventQueue.Count)
				fireCount = _postEventQueue.Count;

			// Events posted by handlers during this pump are left for a later call because the
			// count is fixed beforehand.
			for (int i = 0; i != fireCount; ++i) {
				WindowEvent pumpingEvent = _postEventQueue.Dequeue();
				RaiseEvent(pumpingEvent);
			}

			// True means the queue was non-empty at entry, not that any event fired.
			return true;;
		}

		/// <summary>
		/// 후처리할 이벤트를 큐에 삽입한다.
		/// </summary>
		public void PostEvent(WindowEvent iEvent) {
			_postEventQueue.Enqueue (iEvent);
		}
		#endregion
	}
}
