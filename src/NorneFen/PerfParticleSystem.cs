/*
 * Switches child particle systems on or off according to the PerfManager option level, each within
 * its own minLevel to maxLevel range. In edit mode, Awake fills an empty option list with every
 * ParticleSystem on this object and its children. In play mode it registers as a handler, which
 * applies the current level immediately. With noChangeInPlaying set, a change that arrives while
 * the root system is playing or alive is deferred, and Update applies the current level once the
 * root has stopped and emptied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    /// <summary>
    /// - performance option에 따라 sub effect들을 활성화관리 또는 effect를 전체 비활성화 관리하는 클래스
    /// </summary>
    [ExecuteInEditMode]
    public class PerfParticleSystem : MonoBehaviour, IPerfHandler
    {
        [System.Serializable]
        public class Option
        {
            public ParticleSystem particleSystem;
            /// <summary>
            /// The range is inclusive; with the defaults of 0 to 100, a system is active at every
            /// level in that span.
            /// </summary>
            public int minLevel;
            public int maxLevel = 100;
        }

        #region Parameters
        public List<Option> options = new List<Option>();
        public bool noChangeInPlaying;
        #endregion

        #region Pravite Properties
        ParticleSystem mParticleSystem;
        bool mPendingChange = false;
        #endregion

        #region Base Method
        void Awake()
        {
            mParticleSystem = GetComponent<ParticleSystem>();

            if (Application.isPlaying && ManagerBase<PerfManager>.instance)
            {
                ManagerBase<PerfManager>.instance.RegisterHandler(this);
            }

            // Runs only in the editor and only on an empty list, so ranges set by hand are not
            // overwritten. The list includes this object's own ParticleSystem and inactive
            // children.
            if (!Application.isPlaying && options.Count == 0)
            {
                var subs = GetComponentsInChildren<ParticleSystem>(true);

                foreach (var sub in subs)
                {
                    Option option = new Option();
                    option.particleSystem = sub;
                    options.Add(option);
                }
            }
        }

        void OnDestroy()
        {
            if (Application.isPlaying && ManagerBase<PerfManager>.instance)
            {
                ManagerBase<PerfManager>.instance.UnregisterHandler(this);
            }
        }

        void Update()
        {
            if (mPendingChange)
            {
                // Clear나 Stop이 이미 처리되어있는지 여부 확인
                if (mParticleSystem.isPlaying == false && mParticleSystem.IsAlive() == false)
                {
                    // mPendingChange 최초 true로 설정하기 전에 mParticleSystem.Stop(true) 실행 전제
                    mPendingChange = false;
                    // Applies the level current when the root finishes, not the one that was
                    // deferred.
                    OnOptionChanged(ManagerBase<PerfManager>.instance.optionLevel);
                }
            }
        }
        #endregion

        #region IPerfHandler Implimentation
        public void OnOptionChanged(int level)
        {
            if (noChangeInPlaying)
            {
                // Defers the change; Update retries once the root is neither playing nor alive.
                if (mParticleSystem.isPlaying || mParticleSystem.IsAlive())
                {
                    mPendingChange = true;
                    return;
                }
            }
            mPendingChange = false;

            foreach (var option in options)
            {
                if (!option.particleSystem) continue;

                // Active when minLevel <= level <= maxLevel: a range of 2 to 5 is deactivated at
                // level 6 and activated at level 2.
                bool isActive = (option.minLevel <= level && !(option.maxLevel < level));

                // Objects already in the right state are left alone, so running effects are not
                // restarted.
                if (isActive != option.particleSystem.gameObject.activeSelf)
                {
                    option.particleSystem.gameObject.SetActive(isActive);
                    if (isActive)
                    {
                        // A newly enabled child is played along with its children only if the root
                        // is playing, so it joins an effect already running.
                        if (mParticleSystem.isPlaying)
                            option.particleSystem.Play(true);
                    }
                }
            }
        }
        #endregion
    }
}
