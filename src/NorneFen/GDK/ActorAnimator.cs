/*
 * Drives a Unity Animator by action name. Only names listed in actionNames are honoured: each one
 * either plays the state of that name directly or fires a trigger of the same name. A request that
 * arrives while the component is disabled, or in the frame it was enabled, is only recorded.
 * Update replays the recorded action, or idle, one frame later. UpdateAnimState reads layer 0 at
 * most once per Time.time value, and the isAnimEnded, currentAnimName and currentAnimStateHash
 * getters all go through it. ActorAnimator3D adds nothing to the base.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen.Event;

namespace NorneFen.GDK
{
    public class ActorAnimator3D : ActorAnimatorBase
    {
    }

    public abstract class ActorAnimatorBase : DataContainer, IEventThrower
    {
        public ActorResBase actorRes;
        [SerializeField]
        protected Animator _animator;
        public Animator animator
        {
            get
            {
                // Fetched lazily from actorRes.rawResource and then cached; it stays null when
                // neither source provides an Animator.
                if (_animator) return _animator;

                if (actorRes != null && actorRes.rawResource)
                    _animator = actorRes.rawResource.GetComponent<Animator>();

                return _animator;
            }
        }

        public string idleName = "Idle";
        public List<string> actionNames = new List<string>();
        /// <summary>
        /// Built from actionNames in Awake and used for membership checks; later edits to
        /// actionNames do not reach it.
        /// </summary>
        HashSet<string> mActionNameDict = new HashSet<string>();

        public float animationSpeed
        {
            // Reads 0 and ignores writes when there is no Animator.
            get { return animator ? animator.speed : 0; }
            set { if (animator) animator.speed = value; }
        }

        string mCurrentActionName = string.Empty;
        public virtual string currentActionName { get { return mCurrentActionName; } }

        bool mIsAnimEnded;
        public virtual bool isAnimEnded { get { UpdateAnimState(); return mIsAnimEnded; } }

        string mCurrentAnimName = string.Empty;
        public virtual string currentAnimName { get { UpdateAnimState(); return mCurrentAnimName; } }

        int mCurrentAnimStateHash;
        public virtual int currentAnimStateHash { get { UpdateAnimState(); return mCurrentAnimStateHash; } }

        #region event cycle

        protected virtual void Awake()
        {
            if (actorRes == null)
                actorRes = GetComponent<ActorResBase>();

            mActionNameDict = new HashSet<string>(actionNames);
            mEnabledFrame = Time.frameCount;

            // AlwaysAnimate keeps the Animator updating while off-screen, so the state queries
            // stay current.
            if (animator)
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            // With no names every request would be rejected, so the component turns off and Update
            // never runs.
            if(actionNames.Count == 0)
                enabled = false;
        }

        /// <summary>
        /// Resets the per-use state for a reused object and restarts the one-frame replay delay.
        /// </summary>
        protected virtual void InstantiateFromCache()
        {
            mEnabledFrame = Time.frameCount;
            mCurrentActionName = string.Empty;
            mCurrentAnimName = string.Empty;
            mIsAnimEnded = false;

            if (actionNames.Count == 0) enabled = false;
        }

        protected virtual void Start()
        {
            if (!string.IsNullOrEmpty(currentActionName))
                ExecuteAction(currentActionName, 1, false);
        }

        protected virtual void OnEnable()
        {
            if (actorRes != null && actorRes.actor != null && actorRes.actor.debug)
                LogMon.Log(string.Format("ActorAnimatorBase.OnEnable() : Actor({0}), Action({1})"
                                            , actorRes.name
                                        , currentActionName), this);

            mEnabledFrame = Time.frameCount;
        }

        protected virtual void OnDestroy() {}

        public virtual void OnIdle()
        {
            // Idle blends through its trigger, but it is ignored unless idleName is also listed in
            // actionNames.
            if(!string.IsNullOrEmpty(idleName))
                ExecuteAction(idleName, 1, true);
        }

        int mEnabledFrame;
        protected virtual void Update()
        {
            // Example: enabled during frame 100, this replays on frame 101 with Play and no blend;
            // on every other frame it does nothing.
            if (Time.frameCount == mEnabledFrame + 1)
            {
                if (!string.IsNullOrEmpty(currentActionName))
                    ExecuteAction(currentActionName, 1, false);
                else
                if (!string.IsNullOrEmpty(idleName))
                    ExecuteAction(idleName, 1, false);
            }
        }

        #endregion

        float mUpdatedTime;
        public virtual void UpdateAnimState()
        {
            // Several getter reads within one frame share the same Time.time, so the Animator is
            // queried only once.
            if (mUpdatedTime == Time.time)
                return;

            mUpdatedTime = Time.time;

            if (!animator)
                return;

            var animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (mCurrentAnimStateHash != animatorStateInfo.fullPathHash)
            {
                if (actorRes.actor && actorRes.actor.debug)
                    LogMon.Log("ActorAnimatorBase.Update() animation changed : actor (" + actorRes.name + ") " +
                               mCurrentAnimStateHash + " -> " + animatorStateInfo.fullPathHash, this);

                mCurrentAnimStateHash = animatorStateInfo.fullPathHash;
            }

            // normalizedTime reaches 1 when the state has played once; for a looping state it
            // keeps rising, so this stays true afterwards.
            mIsAnimEnded = animatorStateInfo.normalizedTime >= 1;

            // The first listed name that matches wins; if none matches, the previous name is kept.
            for (int i = 0; i < actionNames.Count; ++i)
            {
                if (animatorStateInfo.IsName(actionNames[i]))
                {
                    if (mCurrentAnimName.CompareTo(actionNames[i]) != 0)
                    {
                        mCurrentAnimName = actionNames[i];
                    }
                    break;
                }
            }
        }

        protected virtual void _ExecuteAction(string actionName, float speed, bool blend)
        {
            // An unlisted name is ignored completely, including its speed.
            if (!mActionNameDict.Contains(actionName)) return;

            // The name is only recorded while inactive, and the enable-frame replay in Update
            // plays it later.
            if (!isActiveAndEnabled)
            {
                mCurrentActionName = actionName;
                if (animator) animator.speed = speed;

                return;
            }

            // In the frame of enabling, the Animator may not be ready, so the request waits for
            // Update on the next frame.
            if (mEnabledFrame == Time.frameCount)
            {
                mCurrentActionName = actionName;
                if (animator) animator.speed = speed;

                return;
            }

            if (actorRes.actor != null && actorRes.actor.debug)
                LogMon.Log(string.Format("ActorAnimatorBase._ExecuteAction() : Actor({0}), Action({1}), Speed({2})"
                                            , actorRes.name
                                            , actionName
                                            , speed), this);

            if (!animator || string.IsNullOrEmpty(actionName))
                return;

            // Clears every other pending trigger so that a stale one cannot fire after this
            // request.
            for (int i = 0; i < actionNames.Count; ++i)
            {
                if (actionNames[i] != actionName)
                    animator.ResetTrigger(actionNames[i]);
            }

            animator.speed = speed;

            // Blending depends on Animator transitions that use the trigger; Play jumps straight
            // to the state of that name.
            if (blend)
                animator.SetTrigger(actionName);
            else
                animator.Play(actionName);

            mCurrentActionName = actionName;
        }

        public void ExecuteAction(ActionInstanceBase actionInstance)	
        {
            // Uses the instance's own speed and always blends.
            ExecuteAction(actionInstance, actionInstance.speed, true);
        }

        public void ExecuteAction(ActionInstanceBase actionInstance, float speed, bool blend)
        {
            // Requires actionInstance.action to be set, because its name selects the animation.
            ExecuteAction(actionInstance.action.actionName, speed, blend);
        }

        public void ExecuteAction(string actionName, float speed = 1f, bool blend = true)
        {
            _ExecuteAction(actionName, speed, blend);
        }
    }
}
