/*
 * Ref<T> wraps a getter and setter pair as one value. TimerWrapper binds a named Timer from a
 * container's Timers collection for subclasses to configure. Setting container moves the
 * onChangedTimers subscription and re-resolves the timer. OnChangeTimers fetches or creates the
 * timer named timerGroup and assigns it, which runs OnChangeTimer. It then calls OnCreatedTimer
 * for a newly added timer, and finally SetupTimer. Debug logging turns on only for the group named
 * in TimerManager's debugTimer.
 */
using System;
using UnityEngine;

namespace NorneFen.GDK
{
    /// <summary>
    /// Every read and write of Value calls the stored delegates, so it always reflects their
    /// current target.
    /// </summary>
    public class Ref<T>
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;

        public Ref(Func<T> getter, Action<T> setter)
        {
            this.getter = getter;
            this.setter = setter;
        }

        public T Value
        {
            get { return getter(); }
            set { setter(value); }
        }
    }
    
    [Serializable]
    public abstract class TimerWrapper : IDataContainer
    {
        public bool debug
        {
            get
            {
                // True only when a TimerManager exists, its debugTimer is non-empty and it equals
                // this wrapper's timerGroup.
                return ManagerBase<TimerManager>.instance 
                       && string.IsNullOrEmpty(ManagerBase<TimerManager>.instance.debugTimer) == false 
                       && timerGroup == ManagerBase<TimerManager>.instance.debugTimer;
            }
        }
        
        public TimerWrapper() { }
        
        public TimerWrapper(ITimersContainer container) { this.container = container; }

        /// <summary>
        /// Removes the handler that OnChangeContainer added to the container's Timers.
        /// </summary>
        ~TimerWrapper()
        {
            if (container != null && container.timers != null)
                container.timers.onChangedTimers.Remove(OnChangeTimers);
        }

        [SerializeField]
        private string _timerGroup = string.Empty;

        [System.NonSerialized]
        private Timer _timer = null;

        private ITimersContainer mContainer = null;
        
        /// <summary>
        /// Copied to the timer's dirtyDelay in OnChangeTimer; ChargeTimer also passes it to
        /// MakeTimersDirty.
        /// </summary>
        public float timerDirtyDelay = float.MaxValue;
        
        public ITimersContainer container
        {
            get
            {
                return mContainer;
            }
            set
            {
                // Assigning the same container returns early, so the handler is never subscribed
                // twice.
                if (mContainer == value)
                    return;

                ITimersContainer oldContainer = mContainer;
                
                mContainer = value;
                
                OnChangeContainer(oldContainer);
            }
        }
        
        public virtual string timerGroup
        {
            get { return _timerGroup; }
            set
            {
                // Changing the group does not rebind the timer by itself; call ChangedTimers
                // afterward to resolve the new group.
                this.CheckUpdateData(string.Empty, ref _timerGroup, value);
            }
        }

        [DataObservable]
        public virtual Timer timer
        {
            get { return _timer; }
            set
            {
                var oldTimer = timer;
                // OnChangeTimer runs only when CheckUpdateData returns true, and it receives the
                // timer read before the change.
                if (this.CheckUpdateData("timer", ref _timer, value))
                    OnChangeTimer(oldTimer);
            }
        }
        
        [DataObservable]
        public virtual bool isActive
        {
            get
            {
                // With no timer bound, isActive reads false and writes are ignored.
                return timer == null ? false : timer.isActive;
            }
            set
            {
                if (timer != null)
                    timer.isActive = value;
            }
        }
        
        [DataObservable]
        public virtual bool isEnded
        { get
        {
            // With no timer bound, the wrapper counts as ended.
            return timer == null ? true : timer.isEnded;
        }}

        protected virtual void OnCreatedTimer() { }
            
        /// <summary>
        /// 타이머가 활동하게 만든다.
        /// </summary>
        public void Play(bool setup = true)
        {
            if (debug)
                LogMon.Log("<color=#ff7f7f>TimerWrapper.Play() : setup (" + setup + "), TimerGroup (" + timerGroup + ")</color>");
            
            // Playing with no bound timer logs an error and does nothing.
            if (timer == null)
            {
                LogMon.LogError("TimerWrapper.Play() error : timer (" + timerGroup + ") is null !!!");
                return;
            }
            
            timer.Play(setup);
        }
        
        public abstract void SetupTimer();

        protected virtual void OnChangeTimer(Timer oldTimer)
        {
            if (debug)
                LogMon.Log("<color=#ff7f7f>TimerWrapper.OnChangeTimer() : TimerGroup (" + timerGroup + ")</color>");
            
            if (timer != null)
                timer.dirtyDelay = timerDirtyDelay;
        }

        protected virtual void OnChangeContainer(ITimersContainer oldContainer)
        {
            if (debug)
                LogMon.Log("<color=#ff7f7f>TimerWrapper.OnChangeContainer() : TimerGroup (" + timerGroup + ")</color>");
            
            // The old Timers is captured first so it can be compared after the switch.
            Timers oldTimers = oldContainer == null ? null : oldContainer.timers;
            
            if (oldContainer != null && oldContainer.timers != null)
                oldContainer.timers.onChangedTimers.Remove(OnChangeTimers);
            
            if (container != null && container.timers != null)
                container.timers.onChangedTimers.Add(OnChangeTimers);

            Timers newTimers = container == null ? null : container.timers;
            // Rebinding happens only when the Timers object differs, so moving between containers
            // that share one Timers keeps the timer.
            if (oldTimers != newTimers)
                OnChangeTimers(oldTimers);
        }

        protected virtual void OnChangeTimers(Timers oldTimers)
        {
            if (debug)
                LogMon.Log("<color=#ff7f7f>TimerWrapper.OnChangeTimers() : TimerGroup (" + timerGroup + ")</color>");
            
            bool newTimer = false;
            Timer newParentTimer = null;
            // An empty group or a missing container leaves newParentTimer null, which clears the
            // bound timer.
            if (container != null && container.timers != null && string.IsNullOrEmpty(timerGroup) == false)
            {
                newParentTimer = container.timers.GetTimer(timerGroup);
                // A missing timer is added under the group name and flagged so OnCreatedTimer runs
                // once for it.
                if (newParentTimer == null)
                {
                    newParentTimer = container.timers.AddTimer(timerGroup);
                    newTimer = true;
                }
            }

            // Order matters: the setter runs OnChangeTimer, then OnCreatedTimer, then SetupTimer.
            // ChargeTimer relies on its handler being attached before it fills the count.
            if (timer != newParentTimer)
            {
                timer = newParentTimer;
                
                if (newTimer)
                    OnCreatedTimer();
                
                SetupTimer();
            }
            else
            {
                if (newTimer)
                    OnCreatedTimer();
            }
        }

        /// <summary>
        /// Public entry point to re-resolve the timer, for example after timerGroup changes.
        /// </summary>
        public void ChangedTimers(Timers oldTimers)
        {
            OnChangeTimers(oldTimers);
        }


    }
}
