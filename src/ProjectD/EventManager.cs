/*
 * Sends events to handlers registered by type, either right away through RaiseEvent or later from
 * a queue that PumpEvents drains. Handlers for one type are merged into a single multicast
 * delegate. Raising an event calls every registered type that the event's runtime type can be
 * assigned to, so base-type handlers also get derived events. The static wrappers go through the
 * singleton, and unregister and raise calls are ignored while it is quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Telreto.ProjectD
{
    public class EventManager : BehaviourSingleton<EventManager>
    {
        public delegate void EventDelegate<T>(T e);

        /// <summary>
        /// Each value is an EventDelegate of exactly the key type, which is what lets DynamicInvoke
        /// pass the event through.
        /// </summary>
        private class SystemEventTable : Dictionary<Type, Delegate> { }

        private SystemEventTable _totalEventDelegates = new SystemEventTable();
        /// <summary>
        /// Posted events wait here until PumpEvents runs.
        /// </summary>
        private Queue<BaseEvent> _postEventQueue = new Queue<BaseEvent>();

        protected override void _OnAwake()
        {
            _RegisterPrerequisiteBehaviour();
        }

        protected override void _OnDestroy()
        {
            _UnregisterPrerequisiteBehaviour();
        }

        public static void RegisterEvent<T>(EventDelegate<T> newEventDelegate)
        {
            Instance._RegisterEvent<T>(newEventDelegate);
        }

        public static void UnregisterEvent<T>(EventDelegate<T> delEventDelegate)
        {
            if (IsInstanceQuitting())
            {
                return;
            }
            Instance._UnregisterEvent(delEventDelegate);
        }

        public static void RaiseEvent(BaseEvent baseEvent)
        {
            if (IsInstanceQuitting())
            {
                return;
            }
            Instance._RaiseEvent(baseEvent);
        }

        private void _RegisterEvent<T>(EventDelegate<T> newEventDelegate)
        {
            Type eventType = typeof(T);

            Delegate handlerDelegate;
            if (_totalEventDelegates.TryGetValue(eventType, out handlerDelegate))
            {
                // Registering the same delegate twice makes it run twice, and each unregister
                // removes only one copy.
                _totalEventDelegates[eventType] = Delegate.Combine(handlerDelegate, newEventDelegate);
            }
            else
            {
                _totalEventDelegates.Add(eventType, newEventDelegate);
            }
        }

        private void _UnregisterEvent<T>(EventDelegate<T> delEventDelegate)
        {
            Type eventType = typeof(T);

            Delegate handlerDelegate;
            if (_totalEventDelegates.TryGetValue(eventType, out handlerDelegate))
            {
                Delegate result = Delegate.Remove(handlerDelegate, delEventDelegate);
                // Delegate.Remove returns null once the last handler is gone, and dropping the key
                // keeps raises from visiting an empty type.
                if (result == null)
                {
                    _totalEventDelegates.Remove(eventType);
                }
                else
                {
                    _totalEventDelegates[eventType] = result;
                }
            }
        }

        private void _RaiseEvent(BaseEvent baseEvent)
        {
            Type eventType = baseEvent.GetType();
            // Handlers are called from a copy of the keys, so they can register or unregister
            // during dispatch; TryGetValue then rechecks that each key still exists.
            List<Type> keyList = new List<Type>(_totalEventDelegates.Keys);

            foreach (Type key in keyList)
            {
                Delegate handlerDelegate;
                if (key.IsAssignableFrom(eventType) && _totalEventDelegates.TryGetValue(key, out handlerDelegate))
                {
                    // DynamicInvoke wraps a handler's exception in TargetInvocationException, and
                    // that stops the remaining handlers.
                    handlerDelegate.DynamicInvoke(new object[] { baseEvent });
                }
            }
        }

        public bool PumpEvents(int pumpLimitCount)
        {
            if (_postEventQueue.Count == 0)
            {
                return false;
            }

            // The count is capped at the queue size. A limit of 10 with 3 queued handles 3, and a
            // limit of 0 handles none but still returns true.
            int queueCount = pumpLimitCount;
            if (queueCount > _postEventQueue.Count)
            {
                queueCount = _postEventQueue.Count;
            }

            for (int i = 0; i != queueCount; ++i)
            {
                BaseEvent ev = _postEventQueue.Dequeue();
                // Events posted by handlers during this pump are outside queueCount and wait for
                // the next pump. While quitting, dequeued events are dropped.
                RaiseEvent(ev);
            }            

            return true;
        }

        public void PostEvent(BaseEvent iEvent)
        {
            _postEventQueue.Enqueue(iEvent);
        }
    }
}
