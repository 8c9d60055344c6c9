/*
 * Shows a loading screen with a random background picture and fills progress bars from 0 to 1. On
 * Start it picks a picture that matches the current language or is marked for all languages,
 * resets the bars and starts one coroutine. A teleport runs ProcessTeleport, which follows the
 * scene loader's progress. A login runs ProcessLogin, which counts loaded network pieces until
 * every piece is done and then hands over to ProcessTeleport. If the dialog has no slider of
 * either kind, neither coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.Network;
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
    public class UIDlgLoading : UIDlgCommon
    {
        /// <summary>
        /// Pairs a background picture with a language. SystemLanguage.Unknown means the picture can
        /// be used in any language.
        /// </summary>
        [System.Serializable]
        public class LoadingTexture
        {
            public SystemLanguage language;
            public Texture2D texture;
        }

        /// <summary>
        /// Chooses which coroutine Start runs, so it must be set before this component's Start
        /// runs. Otherwise the login path is used.
        /// </summary>
        public bool isTeleporting
        {
            get; set;
        }

        public RawImage loadingImage;
        public NorneFen.UI.SliderController sliderControllerLoading;
        public Slider sliderLoading;
        public List<LoadingTexture> loadingTextures = new List<LoadingTexture>();

        private List<LoadingTexture> mAvailableTextures = new List<LoadingTexture>(); 

        protected override void Start()
        {
            base.Start();

            // Without a LocalizationManager the language is Unknown, so only pictures marked
            // Unknown can match.
            SystemLanguage currentLanguage = LocalizationManager.instance ? LocalizationManager.instance.currentLanguage : SystemLanguage.Unknown;
            mAvailableTextures.Clear();
            foreach (LoadingTexture loadingTexture in loadingTextures)
            {
                if (loadingTexture.language == SystemLanguage.Unknown || loadingTexture.language == currentLanguage)
                {
                    mAvailableTextures.Add(loadingTexture);
                }
            }

            if (loadingImage && mAvailableTextures.Count > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so every index from 0 to
                // Count - 1 can be chosen.
                loadingImage.texture = mAvailableTextures[Random.Range(0, mAvailableTextures.Count)].texture;
            }

            // With no progress bar to drive, the dialog returns early and starts no coroutine.
            if (!sliderLoading && !sliderControllerLoading)
            {
                return;
            }

            if (sliderControllerLoading)
            {
                sliderControllerLoading.value = 0f;
            }
            if (sliderLoading)
            {
                sliderLoading.value = 0f;
            }
            
            if (isTeleporting)
            {
                StartCoroutine(ProcessTeleport());
            }
            else
            {
                StartCoroutine(ProcessLogin());
            }
        }

        private IEnumerator ProcessTeleport()
        {
            if (sliderControllerLoading)
            {
                sliderControllerLoading.value = 0f;
            }
            if (sliderLoading)
            {
                sliderLoading.value = 0f;
            }
            
            // First waits for a scene load to appear, then reports its progress until the loader
            // object goes away. A scene that never starts loading keeps this coroutine waiting.
            while (!SceneManager.instance.loadingScene)
            {
                yield return null;
            }
            
            while (SceneManager.instance.loadingScene)
            {
                float loadingValue = SceneManager.instance.loadingScene.loadingProgress;
                if (sliderControllerLoading)
                {
                    sliderControllerLoading.value = loadingValue;
                }
                if (sliderLoading)
                {
                    sliderLoading.value = loadingValue;
                }
                yield return null;
            }
        }

        private IEnumerator ProcessLogin()
        {
            // Counts the loaded items again on every frame. The base total of 3 covers the network
            // connection, the local player and the local character, and each auth process and
            // character sub-data entry adds one more.
            while (true)
            {
                yield return null;

                int loadingCount = 3;
                int loadedNetworkDataCount = 0;

                if (NetworkManager.instance && NetworkManager.instance.isConnected)
                {
                    ++loadedNetworkDataCount;
                }

                if (AuthProcessManager.instance)
                {
                    loadingCount += AuthProcessManager.instance.authProcessList.Count;
                    loadedNetworkDataCount += AuthProcessManager.instance.processedCount;
                }

                if (D.selfPlayer && D.selfPlayer.networkDataStatus.isLoaded && !D.selfPlayer.IsLoadingNetworkData())
                {
                    ++loadedNetworkDataCount;
                }

                // If there is no local character yet, neither the character slot nor its sub-data
                // slots can be counted. The value stays below 1 until the character exists.
                if (D.selfCharacter)
                {
                    int subCount = D.selfCharacter.subDataList.Count;
                    loadingCount += subCount;
                    for (int i = 0; i < subCount; ++i)
                    {
                        ITemplateInstanceSubData subData = D.selfCharacter.subDataList[i];
                        // A null sub-data entry counts as loaded, so an empty slot never blocks
                        // progress.
                        if (subData == null)
                        {
                            ++loadedNetworkDataCount;
                        }
                        else if (subData.networkDataStatus.isLoaded && !subData.IsLoadingNetworkData() && !subData.isLoadingLinkedNetworkData)
                        {
                            ++loadedNetworkDataCount;
                        }
                    }

                    if (D.selfCharacter.networkDataStatus.isLoaded && !D.selfCharacter.IsLoadingNetworkData())
                    {
                        ++loadedNetworkDataCount;
                    }
                }

                // Example: connected, 2 of 3 auth processes done, player loaded, character with 4
                // sub-data of which 1 is ready, and the character itself not loaded. That gives
                // (1+2+1+1)/(3+3+4) = 5/10 = 0.5.
                float loadingValue = loadedNetworkDataCount / (float)loadingCount;
                if (sliderControllerLoading)
                {
                    sliderControllerLoading.value = loadingValue;
                }
                if (sliderLoading)
                {
                    sliderLoading.value = loadingValue;
                }
                // The loop leaves only when every counted piece is loaded, that is when the loaded
                // count equals the total exactly.
                if (loadingValue == 1f)
                {
                    break;
                }
            }
            
            // Yielding the enumerator runs ProcessTeleport to completion as a nested coroutine.
            // The bar then follows the scene load that comes after login.
            yield return ProcessTeleport();
        }
    }
}
