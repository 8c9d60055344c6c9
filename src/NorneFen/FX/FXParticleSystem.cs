/*
 * Plays a ParticleSystem, either in place or as an instantiated copy held in psInstance. Playing
 * gathers every particle system under the played object, inactive ones included, into
 * psInstanceList, which ScaleParticleSize later walks. Stopping acts on the instance if there is
 * one and otherwise on the source system. The instance is destroyed through the object cache only
 * when this component returns to the cache, so a second play before that is refused.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.Util;

namespace NorneFen.FX
{
    [System.Serializable]
    public class FXParticleSystem : FXBase
    {
        [FXType]
        [SerializeField]
        string _fxType = "Particles";
        public override string fxType { get { return _fxType; } }

        public ParticleSystem particleSystem = null;
        public bool instantiate = false;
        public bool usePrefabTransform = false;
        public bool clearOnStop = false;
        public Transform parentTransform = null;
        public AttachType attachType;
        public int rotationTransformIndex = -1;

        [System.NonSerialized]
        public List<ParticleSystem> psInstanceList = new List<ParticleSystem>();
        public ParticleSystem psInstance
        {
            get;
            protected set;
        }

        /// <summary>
        /// Checks the copy in instantiate mode and the source system otherwise. A system that has
        /// stopped emitting still counts as playing while any of its particles, or those of its
        /// children, are alive.
        /// </summary>
        public override bool isPlaying
        {
            get
            {
                if (instantiate) return psInstance && (psInstance.isPlaying || psInstance.IsAliveRecursive());
                else return particleSystem && (particleSystem.isPlaying || particleSystem.IsAliveRecursive());
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            psInstance = null;
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();
            if (psInstance)
            {
                ObjectCacheManager.Destroy(psInstance.gameObject);
                psInstance = null;
            }
        }

        /// <summary>
        /// Any error or early false happens before either callback runs. Once the set-up succeeds,
        /// onPrePlay runs after the object is activated but before Play, and onPostPlay runs after
        /// Play.
        /// </summary>
        protected override bool _Play(System.Action<FXBase> onPrePlay = null, System.Action<FXBase> onPostPlay = null, List<Transform> transforms = null)
        {
            if (psInstance)
            {
                LogMon.LogError("FXParticleSystem._Play() error : " + name + "'s psInstance already exists !!!", psInstance);
                return false;
            }
            if (!particleSystem) return false;
            // The default parent is written back to the field, so later plays reuse it.
            if (!parentTransform) parentTransform = transform;

            Transform rotationTransform = null;
            // Selects one of the additional slot transforms that FXSet passes in order. For
            // example, an index of 1 with two transforms picks the second one, while -1 or an
            // index past the end leaves the rotation source null.
            if (rotationTransformIndex >= 0 && transforms != null && transforms.Count > rotationTransformIndex)
            {
                rotationTransform = transforms[rotationTransformIndex];
            }

            if (instantiate)
            {
                psInstance = InstantiateFX(particleSystem, parentTransform, attachType, usePrefabTransform, rotationTransform);
                psInstanceList.Clear();
                psInstance.GetComponentsInChildren<ParticleSystem>(true, psInstanceList);
                // it seems that particleSystem.Play() does not enable immediately
                if (!psInstance.gameObject.activeSelf) psInstance.gameObject.SetActive(true);
                if (onPrePlay != null) onPrePlay(this);
                psInstance.Play(true);
            }
            else
            {
                // In-place mode leaves psInstance null, which is why _Stop falls through to
                // particleSystem.
                if (!particleSystem.gameObject.activeSelf) particleSystem.gameObject.SetActive(true);
                psInstanceList.Clear();
                particleSystem.GetComponentsInChildren<ParticleSystem>(true, psInstanceList);
                if (onPrePlay != null) onPrePlay(this);
                particleSystem.Play(true);
            }

            if (onPostPlay != null) onPostPlay(this);

            return true;
        }

        protected override void _Stop()
        {
            if (psInstance)
            {
                psInstance.Stop(true);
                if (clearOnStop) psInstance.Clear(true);
            }
            else if (particleSystem)
            {
                particleSystem.Stop(true);
                if (clearOnStop) particleSystem.Clear(true);
            }
        }

        /// <summary>
        /// Only an instantiated copy gets its hierarchy layer and renderer sorting layer changed
        /// here, and the sorting layer is looked up by the GameObject layer's name.
        /// </summary>
        public override void SetLayer(int layer)
        {
            base.SetLayer(layer);
            if (psInstance)
            {
                psInstance.transform.SetLayer(layer);
                var psRenderer = psInstance.GetComponent<ParticleSystemRenderer>();
                if (psRenderer)
                {
                    psRenderer.sortingLayerName = LayerMask.LayerToName(layer);
                }
            }
        }

        /// <summary>
        /// Scales relative to each system's first recorded start size rather than compounding. A
        /// ParticleSystemSizer is added once per system to hold that value. For example, with an
        /// origin of 0.5, a scale of 2 gives 1.0, and a later scale of 3 gives 1.5, not 3.0. Only
        /// systems gathered by the last _Play are affected.
        /// </summary>
        public void ScaleParticleSize(float scale)
        {
            for (var i = 0; i < psInstanceList.Count; ++i)
            {
                var ps = psInstanceList[i];
                if (!ps) continue;
                var sizer = ps.GetComponent<ParticleSystemSizer>();
                if (!sizer)
                {
                    sizer = ps.gameObject.AddComponent<ParticleSystemSizer>();
                    sizer.particleSystem = ps;
                    sizer.originSize = ps.main.startSizeMultiplier;
                }
                // The main module is a struct wrapper; setting a property on this copy writes
                // straight through to the system.
                var main = ps.main;
                main.startSizeMultiplier = sizer.originSize * scale;
            }
        }
    }
}
