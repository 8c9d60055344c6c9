/*
 * Routes events of type T to registered callbacks, grouping callbacks per event value in a private
 * Handlers object. Each Handlers object keeps two separate buckets: callbacks registered for one
 * specific thrower, and callbacks registered without a thrower. A throw with a positive delay
 * starts a coroutine that waits and then re-enters ThrowEvent with zero delay. Callers reach the
 * shared manager through the static instance property. Handlers must be registered before a throw
 * to receive it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;

namespace NorneFen.Event
{
    public abstract class EventManagerGeneric<T> : EventManagerBase
    {
        
        #region Test Function
        [EventType]
        public T testEvent;
        [EditorButton("ThrowTestEvent")]
        public bool throwTestEvent;

        /// <summary>
        /// Fires testEvent with a null argument, zero delay and no thrower, so only handlers
        /// registered without a thrower receive it.
        /// </summary>
        public void ThrowTestEvent()
        {
            ThrowEvent(testEvent, null);
        }//end of function ThrowTestEvent
        #endregion

        private class Handlers
        {
            /// <summary>
            /// Callbacks in this dictionary fire only when ThrowEvent is given the same thrower
            /// they were registered with.
            /// </summary>
            private Dictionary<IEventThrower, EventDelegates4<T, IEventThrower, IEventTarget, object>> mHandlersThrowTarget = new Dictionary<IEventThrower, EventDelegates4<T, IEventThrower, IEventTarget, object>>();
            /// <summary>
            /// Callbacks here fire only for throws with a null thrower; they receive the target and
            /// argument but no thrower.
            /// </summary>
            private EventDelegates3<T, IEventTarget, object> mHandlersNullTarget = new EventDelegates3<T, IEventTarget, object>();
            public Handlers()
            {
                
            }//end of constructor

            public void RegisterHandler(Action<T, IEventThrower, IEventTarget, object> handler, IEventThrower thrower)
            {
                // A null thrower is ignored, so registering through this overload with null adds
                // nothing; use the overload without a thrower instead.
                if (null != thrower)
                {
                    if (false == mHandlersThrowTarget.TryGetValue(thrower, out var dlg))
                    {
                        dlg = new EventDelegates4<T, IEventThrower, IEventTarget, object>();
                        mHandlersThrowTarget.Add(thrower, dlg);
                    }//end of if

                    dlg.Add(handler);
                }//end of if
            }//end of function RegisterHandler

            public void RegisterHandler(Action<T, IEventTarget, object> handler)
            {
                mHandlersNullTarget.Add(handler);
            }//end of function RegisterHandler

            /// <summary>
            /// A thrower that was never registered returns without change.
            /// </summary>
            public void UnregisterHandler(Action<T, IEventThrower, IEventTarget, object> handler, IEventThrower thrower)
            {
                if (null != thrower)
                {
                    if (false == mHandlersThrowTarget.TryGetValue(thrower, out var dlg))
                    {
                        return;
                    }//end of if

                    dlg.Remove(handler);
                }//end of if
            }//end of function UnregisterHandler

            public void UnregisterHandler(Action<T, IEventTarget, object> handler)
            {
                mHandlersNullTarget.Remove(handler);
            }//end of function UnregisterHandler

            /// <summary>
            /// The two buckets never mix: a null thrower reaches only mHandlersNullTarget, and a
            /// non-null thrower reaches only its own entry, returning silently if that thrower has
            /// none.
            /// </summary>
            public void ThrowEvent(T eventType, object argument, IEventThrower thrower, IEventTarget target)
            {
                if (null == thrower)
                {
                    mHandlersNullTarget.Invoke(eventType, target, argument);
                }
                else
                {
                    if (false == mHandlersThrowTarget.TryGetValue(thrower, out var dlg))
                    {
                        return;
                    }//end of if

                    dlg.Invoke(eventType, thrower, target, argument);
                }//end of if
            }//end of function ThrowEvent <Handlers>
        }//end of class Handler

        private Dictionary<T, Handlers> mHandlers = new Dictionary<T, Handlers>();

        protected EventManagerGeneric()
        {
        }//end of constructor

        public static EventManagerGeneric<T> instance 
        { 
            // The as-cast gives null when the shared manager is not an EventManagerGeneric<T>, so
            // callers should check for null before use.
            get { return ManagerBase<EventManagerBase>.instance as EventManagerGeneric<T>; } 
        }//end of property instance

        /// <summary>
        /// Creates the entry on first use. Nothing here removes entries, so unregistering an event
        /// that was never registered also leaves an empty entry behind.
        /// </summary>
        private Handlers GetHandlers(T eventType)
        {
            if(false == mHandlers.TryGetValue(eventType, out var handlers))
            {
                handlers = new Handlers();
                mHandlers.Add(eventType, handlers);
            }//end of if

            return handlers;
        }//end of function GetHandlers

        public void RegisterHandler(T eventType, Action<T, IEventTarget, object> handler) { GetHandlers(eventType).RegisterHandler(handler); }
        public void RegisterHandler(T eventType, Action<T, IEventThrower, IEventTarget, object> handler, IEventThrower thrower) { GetHandlers(eventType).RegisterHandler(handler, thrower); }
        public void UnregisterHandler(T eventType, Action<T, IEventTarget, object> handler) { GetHandlers(eventType).UnregisterHandler(handler); }
        public void UnregisterHandler(T eventType, Action<T, IEventThrower, IEventTarget, object> handler, IEventThrower thrower) { GetHandlers(eventType).UnregisterHandler(handler, thrower); }
        public void ThrowEvent(T eventType, object argument = null) { ThrowEvent(eventType, argument, 0.0f, null, null);  }
        public void ThrowEvent(T eventType, object argument, IEventThrower thrower) { ThrowEvent(eventType, argument, 0.0f, thrower, null); }
        public void ThrowEvent(T eventType, object argument, IEventTarget target) { ThrowEvent(eventType, argument, 0.0f, null, target); }
        public void ThrowEvent(T eventType, object argument, float delay) { ThrowEvent(eventType, argument, delay, null, null); }
        public void ThrowEvent(T eventType, object argument, float delay, IEventThrower thrower) { ThrowEvent(eventType, argument, delay, thrower, null); }
        public void ThrowEvent(T eventType, object argument, float delay, IEventTarget target) { ThrowEvent(eventType, argument, delay, null, target); }


        public void ThrowEvent(T eventType, object argument, float delay, IEventThrower thrower, IEventTarget target)
        {
            // A delay of zero or less, including a negative one, dispatches at once.
            if (delay > 0.0f)
            {
                StartCoroutine(ProcessThrowEvent(eventType, argument, delay, thrower, target));
            }
            else
            {
                // An event that no one has registered for is dropped without error.
                if (false == mHandlers.TryGetValue(eventType, out var handlers))
                {
                    return;
                }//end of if

                handlers.ThrowEvent(eventType, argument, thrower, target);
            }//end of if
        } // end of function ThrowEvent

        private IEnumerator ProcessThrowEvent(T eventType, object argument, float delay, IEventThrower thrower, IEventTarget target)
        {
            // After the wait, the coroutine re-enters ThrowEvent with zero delay, so handlers are
            // looked up when the event fires. For example, ThrowEvent(e, a, 2f) waits 2 seconds;
            // handlers registered during those 2 seconds then receive the event, and handlers
            // removed in that time do not.
            yield return UnityUtil.WaitForSeconds(delay, true);

            ThrowEvent(eventType, argument, 0.0f, thrower, target);
        }//end of function ProcessThrowEvent
    }//end of class EventManagerGeneric<T>
} // end of namespace NorneFen.Event
