/*
 * Drives a UI object attached to an actor. Assigning actor stores it through CheckUpdateData, and
 * only when that reports a change does the rest run. The rest lifts the UI to the actor's scaled
 * height plus its UI offset, notifies observers and refreshes the display. Pop-up messages are
 * played under a child object that is created the first time it is needed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.GDK
{
    public class ActorUI : DataContainer
    {
        public bool debug = false;

        ActorBase mActor;
        [DataObservable]
        public ActorBase actor
        {
            get { return mActor; }
            set
            {
                var oldActor = mActor;
                // The old actor is captured before CheckUpdateData overwrites mActor through ref.
                if (this.CheckUpdateData("actor", ref mActor, value))
                {
                    if (debug)
                    {
                        Debug();
                    }
                    if (actor && actor.actorRes)
                    {
                        // Only the difference is added to y, so localPosition.y ends at
                        // scaledHeight plus uiObjectOffset.y while x and z stay unchanged. For
                        // example, y 1, height 2 and offset 0.3 give a shift of 1.3.
                        transform.localPosition += Vector3.up * (actor.scaledHeight + actor.uiObjectOffset.y - transform.localPosition.y);
                    }
                    OnChangeActor(oldActor);
                    RefreshUI();
                }
            }
        }

        public UI.TimerDisplayer timerDisplayer;

        public UI.PopupMessage debugMessage;
        Transform mPopupParent;
        public Transform popupParent
        {
            get
            {
                if (!mPopupParent)
                {
                    // Created on first access under this transform with an identity local pose,
                    // then reused.
                    mPopupParent = new GameObject("DebugMessage").GetComponent<Transform>();
                    mPopupParent.SetParent(transform);
                    mPopupParent.localPosition = Vector3.zero;
                    mPopupParent.localRotation = Quaternion.identity;
                    mPopupParent.localScale = Vector3.one;
                }
                return mPopupParent;
            }
        }

        void Debug()
        {
        }
        protected virtual void Start()
        {
        }
        public void PlayGameMessage(string message, float duration = 0f)
        {
            // Activates this object when it is inactive, then plays the message only when
            // debugMessage is set.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if (debugMessage)
            {
                debugMessage.PlayClone(message, this.popupParent, duration);
            }
        }
        protected virtual void OnChangeActor(ActorBase oldActor)
        {
            this.UpdateData();
        }
        public virtual void RefreshUI()
        {

        }
    }
}
