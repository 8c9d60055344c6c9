/*
 * Groups the FXBase components found under one object and drives them as a unit. Each PlayClone
 * overload resolves a parent and a rotation, takes an instance from ObjectCacheManager and plays
 * it. Play matches the parent's layer, records the start time and passes the additional slot
 * transforms to each FX. Update stops the set once its duration has passed. It then destroys the
 * set once forceDestroyAfterStop seconds have gone by after the stop, or once autoDestroy is set
 * and no enabled FX is alive. A stopped time of 0 means not stopped yet, and the timing fields are
 * reset on both cache hooks so that a reused instance starts fresh.
 */
using System.Collections.Generic;
using NorneFen;
using NorneFen.Util;
using UnityEngine;
using System;

namespace NorneFen.FX
{
    public class FXSet : MonoBehaviour
    {
        public bool debug = false;

        [FXSetType]
        public string fxSetType = string.Empty;

        [FXSlot]
        public string slotName = string.Empty;
        [FXSlot]
        public List<string> additionalSlots = new List<string>();

        public bool attach = false;
        public Vector3 offset = Vector3.zero;
        public Vector3 rotation = Vector3.zero;
        public bool useRelativeRotation = true;
        public float duration = 2;
        public bool useParentLayer = true;
        public float forceDestroyAfterStop = 0f;

        [EditorButton("TestPlayClone", "", "", false, 0f, true, true)]
        public bool testPlayClone = false;
        public float testStopDelay = 0f;
        [EditorButton("TestPlayCloneAndStop", "", "", false, 0f, true, true)]
        public bool testPlayCloneAndStop = false;
        System.DateTime mPlayedDateTime;
        float mPlayedTime;
        System.DateTime mStoppedDateTime;
        float mStoppedTime;
        /// <summary>
        /// autoDestroy lets Update destroy this set once no enabled FX is alive; autoDestroyClone
        /// is the value each clone receives as its own autoDestroy.
        /// </summary>
        public bool autoDestroy = false;
        public bool autoDestroyClone = false;
        [NonSerialized]
        public List<FXBase> fxList = new List<FXBase>();
        List<Transform> mAdditionalTransforms = new List<Transform>();

        /// <summary>
        /// Set only by PlayClone on the new instance; it is never set on the prefab itself.
        /// </summary>
        public bool isClone { get; private set; }

        public bool isAlive
        {
            get
            {
                for (var i = 0; i < fxList.Count; ++i)
                    if (fxList[i] && fxList[i].isEnabled && fxList[i].isAlive)
                        return true;
                return false;
            }
        }

        public bool isPlaying
        {
            get
            {
                for (var i = 0; i < fxList.Count; ++i)
                    if (fxList[i] && fxList[i].isEnabled && fxList[i].isPlaying)
                        return true;
                return false;
            }
        }

        public void TestPlayClone()
        {
            PlayClone(null, null, null);
        }

        public void TestPlayCloneAndStop()
        {
            var clone = PlayClone(null, null, null);
            clone.StartCoroutine(clone.ProcessTestPlayCloneAndStop());
            clone.testStopDelay = testStopDelay;
        }

        System.Collections.IEnumerator ProcessTestPlayCloneAndStop()
        {
            yield return new WaitForSeconds(testStopDelay);
            Stop();
        }

        protected virtual void Awake()
        {
            // Only active FX components are collected, once, so FX that are inactive at Awake are
            // never played by this set.
            GetComponentsInChildren(false, fxList);
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void InstantiateFromCache()
        {
            mPlayedDateTime = DateTime.MinValue;
            mPlayedTime = 0f;
            mStoppedDateTime = DateTime.MinValue;
            mStoppedTime = 0f;
        }

        protected virtual void OnReturnToCache()
        {
            mPlayedDateTime = DateTime.MinValue;
            mPlayedTime = 0f;
            mStoppedDateTime = DateTime.MinValue;
            mStoppedTime = 0f;
        }

        protected virtual void OnDisable()
        {
        }

        public virtual FXSet PlayClone(FXSlots slots, Action<FXBase> onPrePlay = null, Action<FXBase> onPostPlay = null)
        {
            // gather additional transforms
            mAdditionalTransforms.Clear();
            // One entry is added per additional slot, with null for missing slots or no slots, so
            // the indices keep matching FXParticleSystem.rotationTransformIndex.
            for (var i = 0; i < additionalSlots.Count; ++i)
                mAdditionalTransforms.Add(slots ? slots.GetSlotTransform(additionalSlots[i], true) : null);
            // get slot transform
            var parentSlot = slots ? slots.GetSlot(slotName) : null;
            // calculate rotation
            var instantiateRotation = Quaternion.Euler(rotation);
            // Rotation is taken relative to the slot. For example, rotation (0, 90, 0) under a
            // slot whose relativeRotation is 90 degrees about Y gives identity.
            if (useRelativeRotation && parentSlot != null)
                instantiateRotation = Quaternion.Inverse(parentSlot.relativeRotation) * instantiateRotation;
            // Play copies this list into the clone's own list, so this one can be reused on the
            // next call.
            return PlayClone(parentSlot != null ? parentSlot.slotTransform : null,
                attach, offset, instantiateRotation, onPrePlay, onPostPlay, mAdditionalTransforms);
        }

        /// <summary>
        /// Plays a clone under the given parent with this set's own attach, offset and rotation.
        /// </summary>
        public virtual FXSet PlayClone(Transform parent)
        {
            // No callbacks and no additional transforms are passed.
            return PlayClone(parent, attach, offset, Quaternion.Euler(rotation));
        }

        public virtual FXSet PlayClone(Transform parent, bool attach, Vector3 offset, Quaternion rotation, Action<FXBase> onPrePlay = null, Action<FXBase> onPostPlay = null, List<Transform> transforms = null)
        {
            var clone = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<FXSet>(this, parent, attach);
            // The offset is added to the position that instantiation gave, while the rotation
            // replaces the local rotation.
            clone.transform.localPosition += offset;
            clone.transform.localRotation = rotation;
            clone.isClone = true;
            clone.autoDestroy = autoDestroyClone;

            clone.Play(onPrePlay, onPostPlay, transforms);
            return clone;
        }

        public virtual void Play(Action<FXBase> onPrePlay = null, Action<FXBase> onPostPlay = null, List<Transform> transforms = null)
        {
            // The layer is applied before the FX play, so each FX's SetLayer sees the new layer
            // first.
            if (useParentLayer && transform.parent) SetLayer(transform.parent.gameObject.layer);

            mPlayedDateTime = DateTime.Now;
            mPlayedTime = Time.time;

            mAdditionalTransforms.Clear();
            if (transforms != null)
                for (var i = 0; i < transforms.Count; ++i)
                    mAdditionalTransforms.Add(transforms[i]);

            for (var i = 0; i < fxList.Count; ++i)
            {
                var fx = fxList[i];
                if (fx)
                {
                    // Each FX is pointed back at this set before it plays. A failed FX only logs a
                    // warning, and the remaining ones still play.
                    fx.parent = this;
                    if (!fx.Play(onPrePlay, onPostPlay, mAdditionalTransforms))
                        LogMon.LogWarning("FXSet.Play() warning : failed to Play FX('" + fx.name + "') !!!", null);
                }
            }
        }

        public virtual void Stop(bool destroy = false)
        {
            // Only the first call records the stop time and stops the FX. The destroy request is
            // honoured on every call.
            if (mStoppedTime == 0f)
            {
                mStoppedDateTime = DateTime.Now;
                mStoppedTime = Time.time;
                for (var i = 0; i < fxList.Count; ++i)
                {
                    var fx = fxList[i];
                    if (fx) fx.Stop();
                }
            }
            if (destroy)
                ObjectCacheManager.Destroy(gameObject);
        }

        public virtual void SetLayer(int layer)
        {
            transform.SetLayer(layer);
            for (var i = 0; i < fxList.Count; ++i)
                if (fxList[i])
                    fxList[i].SetLayer(layer);
        }

        protected virtual void Update()
        {
            var curTime = Time.time;
            // The automatic stop needs a recorded start time and a positive duration.
            if (mStoppedTime == 0f && mPlayedTime != 0f && duration > 0 && mPlayedTime + duration <= curTime)
            {
                Stop();
            }
            // With the default forceDestroyAfterStop of 0, the set is destroyed in the same frame
            // it stops. For example, with a duration of 2 and play at 10 s, the first Update at or
            // after 12 s both stops and destroys it.
            if (mStoppedTime != 0f && mStoppedTime + forceDestroyAfterStop <= curTime)
            {
                ObjectCacheManager.Destroy(gameObject);
                return;
            }
            if (autoDestroy && !isAlive)
            {
                ObjectCacheManager.Destroy(gameObject);
                return;
            }
        }
    }

    public class FXSlotAttribute : KeySelectionAttribute
    {
        /// <summary>
        /// Names FXManager and its GetFXSlots method for KeySelectionAttribute, so fields marked
        /// [FXSlot] refer to the manager's slot names.
        /// </summary>
        public FXSlotAttribute() : base(typeof(FXManager), "GetFXSlots", false, true) { }
    }
}
