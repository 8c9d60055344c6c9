/*
 * Drives an inherited Rotator from the owning actor's state. The rotation captured in Awake is
 * used as is while idle, tripled while the character has a target actor, and zeroed once it is
 * dead. The ActorRes is found in the parents at start or on cache reuse, and dropped on
 * destruction or return to cache.
 */
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
    public class ActorResRotator : Rotator
    {
        [System.NonSerialized]
        public ActorRes actorRes = null;
        Vector3 mOriginRotation = Vector3.zero;
        bool mNeedSetup = false;

        protected virtual void Awake()
        {
            mOriginRotation = rotation;
        }

        protected virtual void Start()
        {
            Setup();
        }

        protected virtual void OnDestroy()
        {
            Clear();
        }

        /// <summary>
        /// Setup runs now and, because the flag is set afterwards, again on the next Update; it
        /// only searches while actorRes is still null.
        /// </summary>
        protected virtual void InstantiateFromCache()
        {
            Setup();
            mNeedSetup = true;
        }

        protected virtual void OnReturnToCache()
        {
            Clear();
        }

        public void Setup()
        {
            mNeedSetup = false;
            if (!actorRes)
            {
                actorRes = UnityUtil.FindInParents<ActorRes>(transform);
            }
        }

        public void Clear()
        {
            actorRes = null;
        }

        protected override void Update()
        {
            if (mNeedSetup)
            {
                Setup();
            }

            if(!actorRes || !actorRes.actor)
            {
                return;
            }

            Character character = actorRes.actor.character;
            if(character.status == CharacterStatus.Dead)
            {
                rotation = Vector3.zero;
            }
            else if(character.controller.hasTargetActor)
            {
                rotation = mOriginRotation * 3.0f;
            }
            else
            {
                rotation = mOriginRotation;
            }

            base.Update();
        }
    }
}
