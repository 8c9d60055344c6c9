/*
 * Keeps one scene-persistent component that maps the running Unity platform to a platform name,
 * trying configured entries in order against platforms registered with PlatformManager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public class PlatformAsset : MonoBehaviour
    {
        [System.Serializable]
        public class PlatformData
        {
            // 에셋 번들 이름에 플랫폼 명이 포함되려면 PlatformManager에 정의된 플랫폼 명이어야 합니다. (android etc)
            [Platform]
            public string platformName;                                                          // AssetBundle에 부여된 플랫폼 명.
            public List<RuntimePlatform> additionalPlatforms = new List<RuntimePlatform>();    // 추가로 포함하면 좋은 실제 플랫폼 명.

        }

        public static PlatformAsset      instance;

        public List<PlatformData> platformOrders = new List<PlatformData>();
        
        /// <summary>
        /// A newer instance wins: the previous component is destroyed and the static moved here, so
        /// the old OnDestroy sees it is no longer the instance and leaves the field alone.
        /// </summary>
        protected virtual void Awake()
        {
            DontDestroyOnLoad(gameObject);
            
            if (instance && instance != this)
            {
                Destroy(instance);
            }
            instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// 최적의 platformOrder를 반환한다.
        /// </summary>
        public string GetTopPlatform()
        {
            if (!PlatformManager.instance)
            {
                return string.Empty;
            }


            // List order is priority: an earlier entry matching only through additionalPlatforms
            // beats a later exact runtimePlatform match. Unknown names are skipped, and no match
            // gives an empty string.
            foreach (var platform in platformOrders)
            {
                var plat = PlatformManager.instance.GetPlatform(platform.platformName);
                if (plat == null)
                {
                    continue;
                }

                if (plat.runtimePlatform == Application.platform)
                {
                    return plat.platform;
                }

                // 추가 플랫폼 검사.
                if (platform.additionalPlatforms.Contains(Application.platform))
                {
                    return plat.platform;
                }

            }

            return string.Empty;
        }
    }
}
