/*
 * Defines a kind of action whose per-run state lives in a pooled ActionInstanceBase.
 * _ProcessExecute announces the start to source, target and onExecuted, then steps the subclass's
 * ProcessExecute coroutine, and finally runs EndAction. Stop starts _ProcessStop on the source,
 * which flags the instance, waits for processing to end unless forced, then runs ProcessStop and
 * EndAction. EndAction sends the end notifications and, if this instance is the source's current
 * action, asks the source to run its next one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    public abstract class ActionBase : DataContainer
    {
        public bool animateOnExecute = true;

        public abstract EnumInfo enumInfo { get; }
        public abstract int actionValue { get; }
        public abstract string actionName { get; }

        protected abstract IEnumerator ProcessExecute(ActionInstanceBase actionInstance);

        public virtual ActionInstanceBase NewActionInstance()
        {
            // Instances come from the object pool and are handed back through
            // ReturnActionInstance.
            return ObjectPoolManager.New<ActionInstanceBase>(int.MaxValue);
        }

        public virtual void OnAddedToQueue(ActionInstanceBase actionInstance)
        {
        }

        public virtual void OnRemovedFromQueue(ActionInstanceBase actionInstance)
        {
        }

        public virtual void ReturnActionInstance(ActionInstanceBase actionInstance)
        {
            ObjectPoolManager.Return(actionInstance);
        }

        public virtual bool IsExecutable(ActorBase source, ActorBase target, object arg)
        {
            return true;
        }

        public IEnumerator _ProcessExecute(ActionInstanceBase actionInstance)
        {
            // Start callbacks run before processing is set here.
            ExecuteAction(actionInstance);

            actionInstance.processing = true;

            IEnumerator processing = ProcessExecute(actionInstance);
            // The loop ends when the subclass coroutine finishes or when something clears
            // processing; a forced stop ends it between steps, so the rest of ProcessExecute never
            // runs.
            while (actionInstance.processing && !actionInstance.forceStop && processing.MoveNext())
                yield return processing.Current;

            // If a stop was requested, EndAction is left to _ProcessStop so it runs once; a
            // natural finish ends the action here. A graceful stop waits on the processing flag
            // cleared just below.
            if (actionInstance.processing)
            {
                actionInstance.processing = false;
                if (!actionInstance.requestStop)
                    EndAction(actionInstance);
            }
        }

        private void ExecuteAction(ActionInstanceBase actionInstance)
        {
            if (actionInstance.source.debug)
            {
                string targetName = actionInstance.target ? actionInstance.target.name : "<null>";
                string argText = actionInstance.arg != null ? actionInstance.arg.ToString() : "<null>";
                LogMon.Log(StringBuilderExtensions.Concat(new string[] { "ActionBase.ExecuteAction() started : actor(", actionInstance.source.name, "), actionType(", actionName, "), target(", targetName, "), arg(", argText, ")" }));
            }

            actionInstance.executing = true;

            actionInstance.source._OnExecuteAction(actionInstance);
            if (actionInstance.target)
                actionInstance.target._OnExecutedAction(actionInstance);

            actionInstance.onExecuted.Invoke(actionInstance);
        }

        private void EndAction(ActionInstanceBase actionInstance)
        {
            // A destroyed source tests false through Unity's object comparison; then only an error
            // is logged, and no end callbacks, executing reset or queue advance happen.
            if (!actionInstance.source)
            {
                string errorTargetName = actionInstance.target ? actionInstance.target.name : null;
                string errorArgText = actionInstance.arg == null ? null : actionInstance.arg.ToString();
                string disposedFrom = string.IsNullOrEmpty(actionInstance.disposedFrom) ? string.Empty : actionInstance.disposedFrom;
                LogMon.LogError(StringBuilderExtensions.Concat(new string[] { "ActionBase.EndAction() error : source(null), actionType(", actionName, "), target(", errorTargetName, "), arg(", errorArgText, "), disposedFrom(", disposedFrom, ") !!!" }));
                return;
            }

            actionInstance.source._OnEndAction(actionInstance);
            if (actionInstance.target)
                actionInstance.target._OnEndedAction(actionInstance);

            actionInstance.onEnded.Invoke(actionInstance);

            // executing is cleared only after the callbacks, so handlers still see the action as
            // running.
            actionInstance.executing = false;

            if (actionInstance.source.debug)
            {
                string targetName = actionInstance.target ? actionInstance.target.name : "<null>";
                string argText = actionInstance.arg != null ? actionInstance.arg.ToString() : "<null>";
                LogMon.Log(StringBuilderExtensions.Concat(new string[] { "ActionBase.EndAction() ended : actor(", actionInstance.source.name, ") actionType(", actionName, ") target(", targetName, ") arg(", argText, ")" }));
            }

            // Only the source's current action moves the queue on; ending any other instance
            // leaves the queue alone.
            if (actionInstance.source.currentAction == actionInstance)
                actionInstance.source.ExecuteNext();
        }

        private void StopAction(ActionInstanceBase actionInstance, bool force)
        {
            // stopping is true only while ProcessStop runs, so another stop during that phase is
            // ignored.
            if (actionInstance.stopping)
                return;

            if (actionInstance.source.debug)
            {
                string targetName = actionInstance.target ? actionInstance.target.name : "<null>";
                string argText = actionInstance.arg != null ? actionInstance.arg.ToString() : "<null>";
                LogMon.Log(StringBuilderExtensions.Concat(new string[] { "ActionBase.StopAction() : actor(", actionInstance.source.name, ") actionType(", actionName, ") target(", targetName, ") arg(", argText, ")" }));
            }

            actionInstance.forceStop = force;
            actionInstance.requestStop = true;

            actionInstance.source._OnStopAction(actionInstance);
            if (actionInstance.target)
                actionInstance.target._OnStoppedAction(actionInstance);
        }

        protected virtual bool _IsStoppable(ActionInstanceBase actionInstance)
        {
            return true;
        }

        public bool IsStoppable(ActionInstanceBase actionInstance)
        {
            // Both the per-instance flag and the subclass rule must allow stopping.
            return actionInstance.stoppable && _IsStoppable(actionInstance);
        }

        protected virtual IEnumerator ProcessStop(ActionInstanceBase actionInstance)
        {
            yield break;
        }

        public bool Stop(ActionInstanceBase actionInstance, bool force = false)
        {
            // Repeated calls succeed without starting a second stop.
            if (actionInstance.requestStop)
                return true;

            if (!IsStoppable(actionInstance))
                return false;

            // Unity won't run coroutines on inactive objects, so nothing is started then, and true
            // is still returned.
            if (actionInstance.source && actionInstance.source.gameObject.activeInHierarchy)
                actionInstance.source.StartCoroutine(_ProcessStop(actionInstance, force));

            return true;
        }

        private IEnumerator _ProcessStop(ActionInstanceBase actionInstance, bool force)
        {
            StopAction(actionInstance, force);

            // A graceful stop lets ProcessExecute run on until processing drops. A forced one goes
            // straight on, and the execute loop quits at its next step.
            if (!force)
            {
                while (actionInstance.processing)
                    yield return null;
            }

            actionInstance.stopping = true;
            yield return ProcessStop(actionInstance);
            actionInstance.stopping = false;

            EndAction(actionInstance);
        }
    }
}
