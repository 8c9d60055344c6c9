using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.FX
{
    /// <summary>
    /// One effect of an FXSet. Play starts it and Stop ends it; with a duration above zero it stops
    /// by itself once that time has passed, otherwise it plays until stopped.
    /// </summary>
    public abstract class FXBase : MonoBehaviour
    {
        public enum Status
        {
            None,
            Playing,
            Stopped,
        }

        /// <summary>
        /// Seconds the effect plays; 0 plays until stopped.
        /// </summary>
        public float duration = 0f;

        /// <summary>
        /// The set that plays this effect; its set type decides, through the FXManager, whether the
        /// effect is switched on.
        /// </summary>
        [NonSerialized]
        public FXSet parent;

        /// <summary>
        /// The effect kind, one of FXManager.fxTypes.
        /// </summary>
        public abstract string fxType { get; }

        /// <summary>
        /// Whether the effect is still showing anything.
        /// </summary>
        public abstract bool isPlaying { get; }

        public Status fxStatus { get; private set; }

        /// <summary>
        /// Seconds since the last Play.
        /// </summary>
        public float elapsedTime { get; private set; }

        /// <summary>
        /// False when the component is disabled, or when the FXManager has switched off the set type
        /// of the parent set or this effect kind for it.
        /// </summary>
        public bool isEnabled
        {
            get
            {
                if (!enabled)
                    return false;
                if (!parent || !FXManager.instance)
                    return true;
                var setType = FXManager.instance.GetFXSetType(parent.fxSetType);
                return setType == null || (setType.isEnabledHierarchy && setType.IsEnabledFXType(fxType));
            }
        }

        /// <summary>
        /// Playing, or stopped but still showing (particles fading out).
        /// </summary>
        public bool isAlive
        {
            get { return fxStatus == Status.Playing || isPlaying; }
        }

        /// <summary>
        /// A switched off effect is skipped and counts as played. Returns false when the effect
        /// could not start.
        /// </summary>
        public bool Play(Action<FXBase> onPrePlay = null, Action<FXBase> onPostPlay = null, List<Transform> transforms = null)
        {
            if (!isEnabled)
                return true;

            if (fxStatus == Status.Playing)
                Stop();

            elapsedTime = 0f;
            fxStatus = Status.Playing;
            if (!_Play(onPrePlay, onPostPlay, transforms))
            {
                fxStatus = Status.None;
                return false;
            }
            return true;
        }

        public void Stop()
        {
            if (fxStatus != Status.Playing)
                return;

            fxStatus = Status.Stopped;
            _Stop();
        }

        public virtual void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }

        protected abstract bool _Play(Action<FXBase> onPrePlay = null, Action<FXBase> onPostPlay = null, List<Transform> transforms = null);

        protected abstract void _Stop();

        /// <summary>
        /// Makes a copy of prefab through the object cache. Attach puts it under parent, Position
        /// only at the parent's place; either way at the parent's origin, or at the prefab's local
        /// offset, rotation and scale with usePrefabTransform. A rotationTransform gives it its
        /// rotation.
        /// </summary>
        protected T InstantiateFX<T>(T prefab, Transform parent, AttachType attachType, bool usePrefabTransform, Transform rotationTransform) where T : Component
        {
            var attach = attachType == AttachType.Attach;
            var instance = ObjectCacheManager.instance.InstantiateComponent(prefab, parent, attach);
            if (!instance)
                return null;

            var instanceTransform = instance.transform;
            var prefabTransform = prefab.transform;
            var localPosition = usePrefabTransform ? prefabTransform.localPosition : Vector3.zero;
            var localRotation = usePrefabTransform ? prefabTransform.localRotation : Quaternion.identity;
            var localScale = usePrefabTransform ? prefabTransform.localScale : Vector3.one;

            if (attach || !parent)
            {
                instanceTransform.localPosition = localPosition;
                instanceTransform.localRotation = localRotation;
            }
            else
            {
                instanceTransform.position = parent.TransformPoint(localPosition);
                instanceTransform.rotation = parent.rotation * localRotation;
            }
            instanceTransform.localScale = localScale;

            if (rotationTransform)
                instanceTransform.rotation = rotationTransform.rotation;

            return instance;
        }

        protected virtual void Update()
        {
            if (fxStatus != Status.Playing)
                return;

            elapsedTime += Time.deltaTime;
            if (duration > 0f && elapsedTime >= duration)
                Stop();
        }

        protected virtual void OnReturnToCache()
        {
            fxStatus = Status.None;
            elapsedTime = 0f;
            parent = null;
        }

        protected virtual void OnDestroy()
        {
            fxStatus = Status.None;
            parent = null;
        }
    }
}
