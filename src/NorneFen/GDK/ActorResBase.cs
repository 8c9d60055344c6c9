/*
 * Base component for an actor's visual resource. It holds the model, animator and FX references
 * plus a body cylinder, given by radius and height, that is used for logic and placement. Setting
 * actor runs OnChangeActor, which replays the actor's current action when that action animates on
 * execute. It also calls the scene-change hook when the actor's scene differs and publishes the
 * new actor through UpdateData, all before onChangeActor listeners fire. In the editor, Start runs
 * Setup unless the static ignoreSetupOn flag is set, and returning to the cache detaches the
 * actor.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    [ExecuteInEditMode]
    public abstract class ActorResBase : DataContainer
    {
        /// <summary>
        /// Static switch shared by all instances; when it is true, edit-mode Start skips Setup.
        /// </summary>
        public static bool ignoreSetupOn = false;
        protected ActorBase mActor;
        [EditorButton("SetupSize", false)]
        public bool setupSize = false;
        [SerializeField]
        Bounds _pictureBounds;
        [EditorButton("ImportFbx", false)]
        public bool importFbx = false;
        [EditorButton("SetupFbx", false)]
        public bool setupFbx = false;
        public GameObject rawFbx;
        public AnimatorOverrideController animatorController;
        public GameObject rawResource;
        [EditorButton("SetupResourceRenderer", "", "", false, 0f, true, true)]
        public bool setupResourceRenderer = false;
        [AdvancedList("", true)]
        public System.Collections.Generic.List<Renderer> resourceRenderers = new System.Collections.Generic.List<Renderer>();

        [SerializeField]
        float _radius = 0.5f;
        [SerializeField]
        float _height = 2.0f;
        public ActorAnimatorBase actorAnimator;
        public FX.FXSlots fxSlots;
        public EventDelegates2<ActorResBase, ActorBase> onChangeActor = new EventDelegates2<ActorResBase, ActorBase>();

        protected ActorResBase()
        {
        }


        /// <summary>
        /// User like ability based Actor by this.
        /// <para>Actor Archetype : Player, Monster, Boss, NPC ...</para>
        /// </summary>
        [DataObservable]
        public ActorBase actor
        {
            get
            {
                return mActor;
            }
            set
            {
                // Assigning the same actor does nothing, so neither the hook nor the listeners
                // fire.
                if (mActor == value)
                {
                    return;
                }

                ActorBase oldActor = mActor;
                mActor = value;
                // The hook runs before the listeners, so subscribers see the state that
                // OnChangeActor and its UpdateData call have already set.
                OnChangeActor(oldActor);
                this.onChangeActor.Invoke(this, oldActor);
            }
        }
        /// <summary>
        /// Hypothetical body cylinder radius for control in logic space
        /// </summary>
        public virtual float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }
        /// <summary>
        /// Hypothetical body cylinder radius for placement in geometric space
        /// </summary>
        public virtual float scaledRadius
        {
            // Uses the larger horizontal world scale. For example, radius 0.5 with lossyScale (2,
            // 1, 3) gives 1.5.
            get { return radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.z); }
        }
        /// <summary>
        /// Hypothetical body cylinder height for control in logic space
        /// </summary>
        public virtual float height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// Hypothetical body cylinder height for placement in geometric space
        /// </summary>
        public virtual float scaledHeight
        {
            // For example, height 2 with lossyScale.y 1.5 gives 3.
            get { return height * transform.lossyScale.y; }
        }
        /// <summary>
        /// Local boundary of the picture(capture) image 
        /// </summary>
        public virtual Bounds pictureBounds
        {
            get { return _pictureBounds; }
            set { _pictureBounds = value; }
        }
        protected virtual void Awake()
        {
        }
        protected virtual void Start()
        {
            // Setup runs only in edit mode, which ExecuteInEditMode makes possible, and never
            // while playing.
            if (!Application.isPlaying && !ignoreSetupOn)
            {
                Setup();
            }
        }
        protected virtual void OnDestroy()
        {
            ObjectCacheManager.ReturnAll(gameObject);
        }
        protected virtual void InstantiateFromCache()
        {
        }
        protected virtual void OnReturnToCache()
        {
            // Setting the actor to null runs the full change path, including the scene hook when
            // the old actor had a scene.
            this.actor = null;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            // Draws the body cylinder as a box whose centre sits half the height above the pivot,
            // with width 2 × radius on x and z. The box is transformed into world space, so scale
            // and rotation apply.
            Gizmos.DrawWireCube(transform.TransformPoint(Vector3.up * height / 2), transform.TransformVector(new Vector3(radius * 2, height, radius * 2)));
        }
        protected virtual void OnChangeScene(Scene oldScene)
        {
        }
        public void _ChangedScene(Scene oldScene)
        {
            OnChangeScene(oldScene);
        }
        protected virtual void Setup()
        {
            // The animator is looked up in the children only when it is unset, so an assignment
            // made in the inspector is kept.
            if (!actorAnimator)
                actorAnimator = GetComponentInChildren<ActorAnimatorBase>();
        }
        protected virtual void OnChangeActor(ActorBase oldActor)
        {
            if (actor)
            {
                if (actor.debug)
                {
                    LogMon.Log(string.Format("ActorResBase.OnChangeActor() : oldActor ({0}) newActor ({1})", oldActor ? oldActor.name : string.Empty, actor ? actor.name : string.Empty), this);
                }
                // Replays the new actor's running action, so the animator shows an action already
                // in progress when the resource is attached.
                if (actor.currentAction != null && actor.currentAction.action.animateOnExecute && actorAnimator)
                {
                    actorAnimator.ExecuteAction(actor.currentAction, actor.currentAction.speed, false);
                }
            }

            // A null actor counts as a null scene, so attaching to or detaching from an actor that
            // has a scene also counts as a scene change. When both scenes are null, the hook is
            // skipped.
            Scene newScene = actor ? actor.scene : null;
            Scene oldScene = oldActor ? oldActor.scene : null;
            if (newScene != oldScene)
            {
                _ChangedScene(oldScene);
            }

            // Publishes the actor under the key actor to the observers of this DataContainer.
            this.UpdateData("actor", actor);
        }
        protected virtual void OnCreateTemplate() { }
        protected virtual void OnPreRebuildTemplate() { }
    }
}
