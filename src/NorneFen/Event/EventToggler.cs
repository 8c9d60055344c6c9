using System;
using UnityEngine;

namespace NorneFen.Event
{
    public abstract class EventTogglerBase : Toggler
    {
        protected EventTogglerBase()
        {
        }//end of constructor
    }//end of class EventTogglerBase

    /// <summary>
    /// Runs in edit mode only to keep eventThrower valid; registration and toggling happen only in
    /// play mode.
    /// </summary>
    [ExecuteInEditMode]
    public abstract class EventTogglerEnum<T> : EventTogglerBase
    {
        public string argument;
        public MonoBehaviour eventThrower;
        [EventType]
        public T[] showEvents = new T[0];
        [EventType]
        public T[] hideEvents = new T[0];

        protected EventTogglerEnum()
        {
        }//end of constructor

        /// <summary>
        /// Null when the assigned component does not implement IEventThrower, which makes
        /// registration use the unfiltered path.
        /// </summary>
        public IEventThrower _eventThrower { get { return eventThrower as IEventThrower; } }

        protected override void Awake()
        {
            if (false == Application.isPlaying) return;

            base.Awake();
        }//end of function Awake

        protected override void Start()
        {
            if (false == Application.isPlaying) return;

            base.Start();
        }//end of function Start

        /// <summary>
        /// With a valid thrower the toggler only reacts to events from that sender; without one it
        /// only reacts to events thrown with no sender.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // With no manager for this T, nothing is registered and the toggler never reacts to
            // events.
            if(Application.isPlaying && EventManagerGeneric<T>.instance)
            {
                var thrower = _eventThrower;

                if (null == thrower)
                {
                    for (int i = 0; i < showEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.RegisterHandler(showEvents[i], ToggleOn);
                    }//end of for

                    for (int i = 0; i < hideEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.RegisterHandler(hideEvents[i], ToggleOff);
                    }//end of for
                }
                else
                {
                    for (int i = 0; i < showEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.RegisterHandler(showEvents[i], ToggleOn, thrower);
                    }//end of for

                    for (int i = 0; i < hideEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.RegisterHandler(hideEvents[i], ToggleOff, thrower);
                    }//end of for
                }//end of if
            }//end of if
        }//end of function OnInitialize

        protected override void Update()
        {
            if(false == Application.isPlaying)
            {
                ValidateThrower();
                return;
            }//end of if

            base.Update();
        }//end of function Update

        /// <summary>
        /// Replaces the assigned component with the first IEventThrower on the same GameObject, or
        /// clears it if there is none.
        /// </summary>
        public void ValidateThrower()
        {
            if (false == eventThrower) return;

            foreach (var itemComponent in eventThrower.GetComponents<MonoBehaviour>())
            {
                if (itemComponent is IEventThrower)
                {
                    eventThrower = itemComponent;
                    return;
                }//end of if
            }//end of foreach

            eventThrower = null;
        }

        /// <summary>
        /// Unregistration mirrors OnInitialize. The thrower is read again here, so changing
        /// eventThrower at runtime leaves the first registration in place.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (false == Application.isPlaying) return;

            if (Application.isPlaying && EventManagerGeneric<T>.instance)
            {
                var thrower = _eventThrower;
                if (null == thrower)
                {
                    for (int i = 0; i < showEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.UnregisterHandler(showEvents[i], ToggleOn);
                    }//end of for

                    for (int i = 0; i < hideEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.UnregisterHandler(hideEvents[i], ToggleOff);
                    }//end of for
                }
                else
                {
                    for (int i = 0; i < showEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.UnregisterHandler(showEvents[i], ToggleOn, thrower);
                    }//end of for

                    for (int i = 0; i < hideEvents.Length; ++i)
                    {
                        EventManagerGeneric<T>.instance.UnregisterHandler(hideEvents[i], ToggleOff, thrower);
                    }//end of for
                }//end of if
            }//end of if
        }//end of function OnDestory

        /// <summary>
        /// A non-null argument blocks the toggle when argument is set, arg is IComparable, and the
        /// converted argument compares unequal. For example, "3" against an int 3 passes, while "3"
        /// against 4 returns early.
        /// </summary>
        private void ToggleOn(object arg)
        {
            if (null != arg)
            {
                var argType = arg.GetType();
                try
                {
                    if (false == string.IsNullOrEmpty(argument) && null != argType.GetInterface("IComparable"))
                    {
                        var p1 = arg as IComparable;
                        var p2 = System.Convert.ChangeType(argument, argType) as IComparable;

                        if (p1.CompareTo(p2) != 0)
                        {
                            return;
                        }//end of if
                    }//end of if
                }
                catch(System.Exception)
                {
                    // On a conversion failure the error is logged and the toggle still goes ahead.
                    LogMon.LogError("EventToggler.ToggleOn() error : '" + this.name + "' / '" + argument + "' can't change to type '" + argType + "' !!!");
                }//end of try
            }//end of if

            // The event argument is kept as instigator before switching.
            instigator = arg;
            Toggle(true);
        }//end of function ToggleOn

        private void ToggleOn(T eventType, IEventTarget target, object arg)
        {
            ToggleOn(arg);
        }//end of function ToggleOn

        private void ToggleOn(T eventType, IEventThrower thrower, IEventTarget target, object arg)
        {
            ToggleOn(arg);
        }//end of function ToggleOn

        /// <summary>
        /// Hide events apply no argument filter.
        /// </summary>
        private void ToggleOff(T eventType, IEventTarget target, object arg)
        {
            instigator = arg;
            Toggle(false);
        }//end of function ToggleOff

        private void ToggleOff(T eventType, IEventThrower thrower, object arg)
        {
            instigator = arg;
            Toggle(false);
        }//end of function ToggleOff

        private  void ToggleOff(T eventType, IEventThrower thrower, IEventTarget target, object arg)
        {
            instigator = arg;
            Toggle(false);
        }//end of function ToggleOff
    }//end of class EventTogglerEnum
}//end of namespace NorneFen.Event
