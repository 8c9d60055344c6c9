/*
 * Moves a visual projectile from a source to a target, each given as FX slots or a plain position,
 * through phases run by one coroutine. ProcessPlay first plays the ready FX until it ends. It then
 * flies the object toward the target with constant acceleration, emitting tail particles at fixed
 * spacing and raising onReached on arrival. Last, it plays the explode or unexplode FX picked by
 * the trigger flags and hands itself back to the object cache. mStatus records the phase and gates
 * the trigger setters; Clear tears down every FX instance and resets the triggers before each play
 * and on return to the cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.FX;
using NorneFen.UI;

namespace NorneFen.GDK
{
    public class Projectile : MonoBehaviour
    {
        /// <summary>
        /// An endpoint: position is used when slots is null, and also for the start point when the
        /// source slots lack the named slot.
        /// </summary>
        public struct Position
        {
            public FXSlots slots;
            public Vector3 position;

            public Position(FXSlots slots, Vector3 position)
            {
                this.slots = slots;
                this.position = position;
            }
        }

        /// <summary>
        /// The order matters: the trigger setters compare status with &gt;=, so Unexplode counts as
        /// at or past Explode.
        /// </summary>
        public enum Status
        {
            None,
            Ready,
            Fly,
            Explode,
            Unexplode
        }

        public bool debug;
        public PopupMessage debugMessage;

        //! Moving Info.

        public bool guidedProjectile = false;
        public float initialSpeed = 5f;
        public float acceleration = 0f;

        //! Slot Settings

        [FXSlot]
        public string sourceSlotName;
        [FXSlot]
        public string targetSlotName;

        //! Prefab Settings

        public FXSet readyPrefab;
        public FXSet flyPrefab;
        public FXSet explodePrefab;
        public FXSet unexplodePrefab;
        public ParticleSystem tailPrefab;

        public float tailMinDistance = 1f;
        public int tailEmitCount = 1;

        //! User Data

        public object userData;

        public EventDelegates1<Projectile> onReached = new EventDelegates1<Projectile>();

        Status mStatus;
        public Status status { get { return mStatus; } }

        protected FXSet mReadyFx;
        protected FXSet mFlyFx;
        protected FXSet mExplodeFx;
        protected FXSet mUnexplodeFx;
        protected ParticleSystem mTailParticles;

        protected bool mTriggeredFly;
        public bool triggeredFly
        {
            get { return mTriggeredFly; }
            set
            {
                // A trigger can't be raised once its phase has begun, e.g. setting triggeredFly to
                // true is ignored while status is Fly; lowering a trigger is always allowed.
                if (value && status >= Status.Fly)
                    return;
                mTriggeredFly = value;
            }
        }

        protected bool mTriggeredExplode;
        public bool triggeredExplode
        {
            get { return mTriggeredExplode; }
            set
            {
                if (value && status >= Status.Explode)
                    return;
                mTriggeredExplode = value;
            }
        }

        protected bool mTriggeredUnexplode;
        public bool triggeredUnexplode
        {
            get { return mTriggeredUnexplode; }
            set
            {
                // This is compared against Explode too, so neither end trigger can be raised once
                // either end phase is reached.
                if (value && status >= Status.Explode)
                    return;
                mTriggeredUnexplode = value;
            }
        }

        protected virtual void OnPlay()
        {
        }

        protected virtual void OnExplode()
        {
        }

        protected virtual void OnUnexplode()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnReturnToCache()
        {
            // Listeners are dropped so a reused instance doesn't call handlers registered for an
            // earlier flight.
            onReached.Clear();
            Clear();
        }

        public Projectile PlayClone(FXSlots sourceSlots, FXSlots targetSlots, Vector3 targetOffset = default(Vector3))
        {
            // Each overload takes an instance from the object cache and starts it there, so
            // callers work with the returned clone, not this prefab.
            Projectile clone = ObjectCacheManager.instance.InstantiateComponent<Projectile>(this, null, true);
            clone.Play(sourceSlots, targetSlots, targetOffset);
            return clone;
        }

        public Projectile PlayClone(Vector3 sourcePosition, FXSlots targetSlots, Vector3 targetOffset = default(Vector3))
        {
            Projectile clone = ObjectCacheManager.instance.InstantiateComponent<Projectile>(this, null, true);
            clone.Play(sourcePosition, targetSlots, targetOffset);
            return clone;
        }

        public Projectile PlayClone(FXSlots sourceSlots, Vector3 targetPosition, Vector3 targetOffset)
        {
            Projectile clone = ObjectCacheManager.instance.InstantiateComponent<Projectile>(this, null, true);
            clone.Play(sourceSlots, targetPosition, targetOffset);
            return clone;
        }

        public Projectile PlayClone(Vector3 sourcePosition, Vector3 targetPosition, Vector3 targetOffset)
        {
            Projectile clone = ObjectCacheManager.instance.InstantiateComponent<Projectile>(this, null, true);
            clone.Play(sourcePosition, targetPosition, targetOffset);
            return clone;
        }

        public void Play(FXSlots sourceSlots, FXSlots targetSlots, Vector3 targetOffset)
        {
            // Drops FX and triggers left from any earlier run; a slot-based endpoint is passed
            // with a zero position.
            Clear();

            StartCoroutine(ProcessPlay(new Position(sourceSlots, Vector3.zero), new Position(targetSlots, Vector3.zero), targetOffset));
        }

        public void Play(Vector3 sourcePosition, FXSlots targetSlots, Vector3 targetOffset)
        {
            Clear();

            StartCoroutine(ProcessPlay(new Position(null, sourcePosition), new Position(targetSlots, Vector3.zero), targetOffset));
        }

        public void Play(FXSlots sourceSlots, Vector3 targetPosition, Vector3 targetOffset)
        {
            Clear();

            StartCoroutine(ProcessPlay(new Position(sourceSlots, Vector3.zero), new Position(null, targetPosition), targetOffset));
        }

        public void Play(Vector3 sourcePosition, Vector3 targetPosition, Vector3 targetOffset)
        {
            Clear();

            StartCoroutine(ProcessPlay(new Position(null, sourcePosition), new Position(null, targetPosition), targetOffset));
        }

        public void Clear()
        {
            if (mReadyFx)
                ClearFx(ref mReadyFx);

            if (mFlyFx)
                ClearFx(ref mFlyFx);

            if (mExplodeFx)
                ClearFx(ref mExplodeFx);

            if (mUnexplodeFx)
                ClearFx(ref mUnexplodeFx);

            if (mTailParticles)
            {
                mTailParticles.Stop();
                ObjectCacheManager.Destroy(mTailParticles.gameObject);
                mTailParticles = null;
            }

            mTriggeredFly = false;
            mTriggeredExplode = false;
            mTriggeredUnexplode = false;
        }

        private void ClearFx(ref FXSet fxInstance)
        {
            // The field is taken by ref so the caller's reference is nulled once the object goes
            // back to the cache, and a later Clear skips it.
            fxInstance.Stop();
            ObjectCacheManager.Destroy(fxInstance.gameObject);
            fxInstance = null;
        }

        protected virtual IEnumerator ProcessReady(Position source, Position target)
        {
            mStatus = Status.Ready;
            // Without a ready prefab this phase ends at once and the flight follows.
            if (!readyPrefab)
                yield break;

            if (source.slots)
                mReadyFx = readyPrefab.PlayClone(source.slots);
            else
                mReadyFx = readyPrefab.PlayClone(null, false, source.position, Quaternion.identity);

            // Waits for the FX to finish on its own; triggeredFly only cuts it short, and the
            // flight follows either way.
            while (mReadyFx.isPlaying)
            {
                if (triggeredFly)
                {
                    mReadyFx.Stop(false);
                    break;
                }

                yield return null;
            }

            ClearFx(ref mReadyFx);
        }

        protected virtual IEnumerator ProcessFly(Projectile.Position source, Projectile.Position target, Vector3 targetOffset)
        {
            mStatus = Status.Fly;

            //! Destination
            Transform sourceTransform = source.slots ? source.slots.GetSlotTransform(sourceSlotName) : null;
            // The named source slot gives the start point; if it is missing, the Position's own
            // value is used, which is zero for slot-based endpoints.
            transform.position = sourceTransform ? sourceTransform.position : source.position;

            Transform targetTransform = null;
            Vector3 targetPos = transform.position;
            if (target.slots)
            {
                targetTransform = target.slots.GetSlotTransform(targetSlotName);
                // The offset is applied in the slot's local space, following its rotation and
                // scale, e.g. (0,1,0) on a slot scaled 2 lands 2 units along its up axis; without
                // a slot it is added in world space.
                if (targetTransform)
                    targetPos = targetTransform.position + targetTransform.TransformVector(targetOffset);
                else
                    targetPos = target.slots.transform.position + targetOffset;
            }
            else
                targetPos = target.position + targetOffset;

            transform.LookAt(targetPos);

            // The tail starts at the launch point, and EmitTail advances it from here.
            mTailPosition = transform.position;

            if (debug && debugMessage)
                debugMessage.PlayClone("ProcessFly", null, -1f).transform.position = transform.position;

            if (flyPrefab)
                mFlyFx = flyPrefab.PlayClone(transform, true, Vector3.zero, Quaternion.identity);

            if (tailPrefab)
                mTailParticles = ObjectCacheManager.instance.InstantiateComponent<ParticleSystem>(tailPrefab, null, true);

            // Direction is fixed at launch unless guidedProjectile aims it again below.
            Vector3 direction = (targetPos - transform.position).normalized;
            float speed = initialSpeed;
            float elapsed = 0f;

            while (!triggeredExplode || !triggeredUnexplode)
            {
                yield return null;

                float deltaTime = Time.deltaTime;
                float newSpeed = speed + deltaTime * acceleration;
                // Distance uses the mean of the old and new speeds, which is exact for constant
                // acceleration: speed 5, acceleration 2 and a 0.5 s frame give a new speed of 6
                // and 2.75 units moved.
                float deltaMoved = (speed + newSpeed) / 2f * deltaTime;
                speed = newSpeed;
                elapsed += deltaTime;

                //? (주의) ObjectCacheManager에서 관리되므로, OnDestroy() 호출 전에 TargetTransform이 사라질 수 있다.
                if (guidedProjectile && targetTransform && targetPos != targetTransform.position)
                {
                    // The projectile aims again only when the tracked slot has moved since the
                    // last frame.
                    targetPos = targetTransform.position;
                    direction = (targetPos - transform.position).normalized;
                    transform.LookAt(targetPos);
                }

                float leftDist = Vector3.Distance(targetPos, transform.position);
                // When this frame's step would reach the target, it snaps to the target to avoid
                // overshoot and ends the flight.
                if (deltaMoved >= leftDist)
                {
                    transform.position = targetPos;
                    EmitTail();
                    break;
                }
                transform.position += direction * deltaMoved;
                EmitTail();
            }

            if (debug && debugMessage)
                debugMessage.PlayClone(string.Format("Reached ({0})", onReached.delegates.Count), null, -1f)
                    .transform.position = transform.position;

            // Listeners run once the projectile sits on the target and while status is still Fly,
            // so they can still set triggeredExplode or triggeredUnexplode to choose the outcome.
            onReached.Invoke(this);
        }

        void EmitTail()
        {
            if (!mTailParticles)
                return;

            // Emits at even spacing whatever the frame rate: moving 2.5 units with tailMinDistance
            // 1 emits at 1 and 2 units along and carries 0.5 into the next call.
            Vector3 offset = transform.position - mTailPosition;
            Vector3 dir = offset.normalized;
            float distance = offset.magnitude;
            while (distance >= tailMinDistance)
            {
                //? Interpolation
                mTailPosition += dir * tailMinDistance;
                distance -= tailMinDistance;

                mTailParticles.transform.position = mTailPosition;
                mTailParticles.Emit(tailEmitCount);
            }
        }

        Vector3 mTailPosition;

        /// <summary>
        /// ProcessReady and ProcessFly are yielded as nested coroutines, so each phase finishes
        /// before the next starts.
        /// </summary>
        IEnumerator ProcessPlay(Position source, Position target, Vector3 targetOffset)
        {
            OnPlay();

            yield return ProcessReady(source, target);

            yield return ProcessFly(source, target, targetOffset);

            // Explode wins if both triggers are set; with neither set, no end FX plays.
            if (triggeredExplode)
            {
                mStatus = Status.Explode;
                if (explodePrefab)
                {
                    // End FX use the target slots or the raw target position, not the offset point
                    // the projectile flew to.
                    if (target.slots)
                        mExplodeFx = explodePrefab.PlayClone(target.slots);
                    else
                        mExplodeFx = explodePrefab.PlayClone(null, false, target.position, Quaternion.identity);
                }

                OnExplode();
            }
            else if (triggeredUnexplode)
            {
                mStatus = Status.Unexplode;
                if (unexplodePrefab)
                {
                    if (target.slots)
                        mExplodeFx = unexplodePrefab.PlayClone(target.slots);
                    else
                        mExplodeFx = unexplodePrefab.PlayClone(null, false, target.position, Quaternion.identity);
                }

                OnUnexplode();
            }

            mStatus = Status.None;

            // The instance hands itself back to the cache at the end of its own coroutine; another
            // flight needs a new Play.
            ObjectCacheManager.Destroy(gameObject);
        }
    }
}
