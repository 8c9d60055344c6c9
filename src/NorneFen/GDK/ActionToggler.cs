/*
 * Shows or hides this object depending on whether the action an actor just executed is one of the
 * listed action names. In play mode it takes the actor directly or through actorRes and, if
 * rootActor is set, moves up to the root actor. It then converts the names to integer values
 * through the actor's enum info and subscribes to onExecuteAction. When the actor changes, the
 * handler moves to the new actor and the values are rebuilt. With no actor at all, it falls back
 * to defaultShow.
 */
using NorneFen.Event;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    public class ActionToggler : Toggler
    {
        [SerializeField]
        private ActorBase _actor;
        [DataObservable]
        public virtual ActorBase actor
        {
            get { return _actor; }
            set
            {
                var oldActor = actor;
                // OnChangeActor runs only when CheckUpdateData returns true, and it receives the
                // actor that was held before the assignment.
                if (this.CheckUpdateData("actor", ref _actor, value) == true)
                    OnChangeActor(oldActor);
            }
        }
        public ActorResBase actorRes;

        public bool rootActor = true;


        public List<string> actions = new List<string>();
        /// <summary>
        /// Integer values of the names in actions, rebuilt by SetupActor, so the check on each
        /// executed action compares ints instead of strings.
        /// </summary>
        HashSet<int> mActionValues = new HashSet<int>();

        #region event cycle method

        protected override void OnInitialize()
        {
            // In edit mode nothing is subscribed, so the object keeps its current visibility.
            if (!Application.isPlaying) return;

            if (_debug) LogMon.Log("ActionToggler.OnIntialize() : " + base.transform.GetHierarchyPath(), null);

            if (actor == null && actorRes == null)
            {
                Toggle(defaultShow, true);
                return;
            }

            if (actorRes != null)
            {
                // Subscribing before the null check lets a later actor assignment on actorRes
                // still reach this toggler.
                actorRes.onChangeActor.Add(OnChangeActor);

                if (actorRes.actor == null)
                {
                    Toggle(defaultShow, true);
                    return;
                }

                actor = actorRes.actor;
            }

            // With rootActor set, the toggler follows actions run on the root of the actor
            // hierarchy rather than on the assigned actor.
            if (rootActor) actor = actor.root;

            SetupActor();
            actor.onExecuteAction.Add(OnExecuteAction);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (!Application.isPlaying) return;

            if (actorRes != null)
                actorRes.onChangeActor.Remove(OnChangeActor);

            if (actor != null)
                actor.onExecuteAction.Remove(OnExecuteAction);
        }

        #endregion

        protected void SetupActor()
        {
            // Cleared first, so a null actor leaves an empty set and every executed action then
            // hides the object.
            mActionValues.Clear();
            if (actor == null) return;

            for (int i = 0; i < actions.Count; ++i)
                mActionValues.Add(actor.enumInfo.nameToValue[actions[i]]);
        }

        #region evnet method

        protected virtual void OnChangeActor(ActorBase oldActor)
        {
            if (oldActor != null)
                oldActor.onExecuteAction.Remove(OnExecuteAction);

            if (actor != null)
            {
                if (rootActor) actor = actor.root;

                SetupActor();
                actor.onExecuteAction.Add(OnExecuteAction);
            }
        }

        /// <summary>
        /// Handler for actorRes.onChangeActor that forwards through the actor setter; a null
        /// actorRes clears the actor.
        /// </summary>
        protected virtual void OnChangeActor(ActorResBase actorRes, ActorBase oldActor)
        {
            actor = actorRes != null ? actorRes.actor : null;
        }

        private void OnExecuteAction(ActionInstanceBase actionInstance)
        {
            // Any action not in the list toggles the object off, so it is visible only while a
            // listed action was the latest one executed.
            Toggle(mActionValues.Contains(actionInstance.action.actionValue));
        }

        #endregion
    }

}
