/*
 * Component that binds to a Character on the same GameObject, caches that character's actor, and
 * offers overridable hooks for character changes, login, loading and action events. The character
 * property fetches the Character component on first read. Awake registers this controller on the
 * character and subscribes OnLoggedIn with LoginManager when one exists. OnDestroy and
 * OnReturnToCache remove that subscription and clear the character, and InstantiateFromCache
 * replays Awake then Start so a cached object is set up again.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.CharController")]
    public class CharController : DataContainer
    {
        Character mCharacter;
        ActorBase mActor;

        public Character character
        {
            get
            {
                // The lookup goes through the setter, so mActor is cached and OnChangeCharacter
                // also fires on this first read.
                if (!mCharacter)
                    character = GetComponent<Character>();

                return mCharacter;
            }

            set
            {
                Character oldCharacter = mCharacter;

                mCharacter = value;

                // The actor is captured at assignment, so the actor property returns whatever the
                // character held at that moment.
                mActor = mCharacter ? mCharacter.actor : null;

                OnChangeCharacter(oldCharacter);
            }
        }

        public ActorBase actor { get { return mActor; } }

        /// <summary>
        /// Falls back to this component's own transform when there is no actor.
        /// </summary>
        public virtual Transform rootTransform { get { return actor ? actor.rootTransform : transform; } }

        protected virtual void OnChangeCharacter(Character oldCharacter) { }
        
        protected virtual void OnLoggedIn(LoginUser loginUser) { }

        protected virtual void OnLoaded() { }

        public virtual void OnExecuteAction(ActionInstanceBase actionInstance) { }
        public virtual void OnEndAction(ActionInstanceBase actionInstance) { }
        public virtual void OnStopAction(ActionInstanceBase actionInstance) { }

        public virtual void OnExecutedAction(ActionInstanceBase actionInstance) { }
        public virtual void OnEndedAction(ActionInstanceBase actionInstance) { }
        public virtual void OnStoppedAction(ActionInstanceBase actionInstance) { }

        protected virtual void Awake()
        {
            if (character)
                character.controller = this;

            if (LoginManager.instance)
                LoginManager.instance.AddLoginDelegate(OnLoggedIn);
        }

        protected virtual void Start() { }
        
        protected virtual void OnDestroy()
        {
            if (LoginManager.instance)
                LoginManager.instance.RemoveLoginDelegate(OnLoggedIn);

            character = null;
        }

        protected virtual void InstantiateFromCache()
        {
            Awake();
            Start();
        }

        protected virtual void OnReturnToCache()
        {
            if (LoginManager.instance)
                LoginManager.instance.RemoveLoginDelegate(OnLoggedIn);

            character = null;
        }

        public void Loaded()
        {
            OnLoaded();
        }
    }
}
