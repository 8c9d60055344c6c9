/*
 * Holds one queued or running action: the action, its source and target actors, an argument and
 * the run flags. Setup fills it and Reset restores every default. DisposeActionInstance resets it,
 * then hands it back to its action's pool, or to ObjectPoolManager when no action was set. The
 * forceStop and requestStop setters ignore assignments that change nothing and log only when the
 * source actor has debug on.
 */
using UnityEngine;

using NorneFen.Event;
using System;

namespace NorneFen.GDK
{
    /************************************************************************/
    /* ActionInstanceBase													*/
    /************************************************************************/

    public class ActionInstanceBase : IDataContainer
    {
        // set script
        public ActorBase target;
        public object arg;
        public float speed = 1;
        public bool forceTest;
        public bool stoppable = true;
        public bool cancellable = true;

        // properties
        public ActionBase action { get; protected set; }
        public ActorBase source { get; protected set; }

        private bool mForceStop;
        public bool forceStop
        {
            get { return mForceStop; }
            set
            {
                // Assigning the current value returns at once, so the debug log fires only on a
                // real change.
                if (mForceStop == value) return;

                if (source && source.debug)
                    LogMon.Log("ActionInstanceBase.set_forceStop : instance (" + debugInfo + ")", source);

                mForceStop = value;
            }
        }

        private bool mRequestStop;
        public bool requestStop
        {
            get { return mRequestStop; }
            set
            {
                if (mRequestStop == value) return;

                if(source && source.debug)
                    LogMon.Log("ActionInstanceBase.set_requestStop : instance (" + debugInfo + ")", source);

                mRequestStop = value;
            }
        }

        public bool processing;
        public bool executing;
        public bool stopping;

        /// <summary>
        /// True through both the executing and the stopping phases, so it stays true until the
        /// instance is fully finished.
        /// </summary>
        public bool playing { get { return executing || stopping; } }
        /// <summary>
        /// Without an action it shows the runtime type name, and it prints "null" for a missing
        /// source, target or argument.
        /// </summary>
        public string debugInfo { get { return string.Format("Action({0}) - S({1}) / T({2} / A({3})"
                                                            , action != null ? action.actionName : this.GetType().Name
                                                            , source != null ? source.debugInfo : "null"
                                                            , target != null ? target.debugInfo : "null"
                                                            , arg != null ? arg.ToString() : "null"); } }

        public string disposedFrom;

        public EventDelegates1<ActionInstanceBase> onExecuted = new EventDelegates1<ActionInstanceBase>();
        public EventDelegates1<ActionInstanceBase> onEnded = new EventDelegates1<ActionInstanceBase>();

        public void Setup(ActionBase action, ActorBase source, ActorBase target, object arg)
        {
            this.action = action;
            this.source = source;
            this.target = target;
            this.arg = arg;

            // Clears the previous dispose note so that a reused instance does not report where it
            // was last disposed.
            disposedFrom = string.Empty;
        }

        /// <summary>
        /// Restores the defaults: speed 1, stoppable and cancellable true, every flag false. source
        /// is cleared before forceStop and requestStop are reset, so those setters never log here.
        /// disposedFrom is left unchanged.
        /// </summary>
        public virtual void Reset()
        {
            action = null;
            source = null;
            target = null;
            arg = null;

            speed = 1;
            forceTest = false;
            stoppable = true;
            cancellable = true;

            forceStop = false;
            requestStop = false;
            processing = false;
            executing = false;
            stopping = false;
        }

        /// <summary>
        /// Both queue hooks forward to the action only when one is set, so a reset instance can be
        /// queued without failing.
        /// </summary>
        public virtual void OnAddedToQueue() { if (action != null) action.OnAddedToQueue(this); }
        public virtual void OnRemovedFromQueue() { if (action != null) action.OnRemovedFromQueue(this); }

        public virtual void DisposeActionInstance(string disposedFrom)
        {
            if (source && source.debug)
                LogMon.Log(string.Format("ActionInstanceBase.DisposeActionInstance() : {0})", debugInfo), source);

            // Reset clears action, so it is kept beforehand to pick the pool the instance
            // returns to.
            ActionBase ownerAction = action;
            Reset();

            // Written after Reset, so the note survives until the next Setup clears it.
            this.disposedFrom = disposedFrom;

            // Without an action there is no action-owned pool, so the shared pool manager takes
            // the instance instead.
            if (ownerAction != null) 
                ownerAction.ReturnActionInstance(this);
            else
                ObjectPoolManager.Return(this);
        }

        public override string ToString()
        {
            return debugInfo;
        }
    }
}
