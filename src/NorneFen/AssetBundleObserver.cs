/*
 * Combines a group of asset bundles into observable download state: whether any needs download,
 * whether any is loading, average progress, and total and remaining size. A coroutine waits for
 * the manager to finish initializing and can fill assetBundleRefList from assetBundlePrefix. It
 * then sets up each ref and subscribes to its bundle's progress and status events. Those events
 * recompute the totals, and setters push derived values such as readable sizes and remaining
 * progress to observers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public class AssetBundleObserver : DataContainer
    {
        /// <summary>
        /// Raised when needDownload changes value.
        /// </summary>
        public EventDelegates1<AssetBundleObserver> onChangeNeedDownload = new EventDelegates1<AssetBundleObserver>();

        /// <summary>
        /// Matched with StartsWith against registered bundle names; ignored when assetBundleRefList
        /// already has entries.
        /// </summary>
        public string assetBundlePrefix = string.Empty;

        public List<AssetBundleRef> assetBundleRefList = new List<AssetBundleRef>();

        private float mLoadingProgress;
        /// <summary>
        /// Setting a new value also pushes loadingProgressRemain, which is derived and has no
        /// setter of its own.
        /// </summary>
        [DataObservable]
        public float loadingProgress
        {
            get { return mLoadingProgress; }
            set
            {
                if (this.CheckUpdateData("loadingProgress", ref mLoadingProgress, value))
                {
                    this.UpdateData("loadingProgressRemain", loadingProgressRemain);
                }
            }
        }

        [DataObservable]
        public float loadingProgressRemain { get { return 1.0f - mLoadingProgress; } }

        private bool mNeedDownload = false;
        [DataObservable]
        public bool needDownload
        {
            get { return mNeedDownload; }
            set
            {
                if (this.CheckUpdateData("needDownload", ref mNeedDownload, value))
                {
                    onChangeNeedDownload.Invoke(this);
                }
            }
        }

        private bool mIsDownloading = false;
        [DataObservable]
        public bool isDownloading
        {
            get { return mIsDownloading; }
            set { this.CheckUpdateData("isDownloading", ref mIsDownloading, value); }
        }

        private long mTotalSize = 0L;
        /// <summary>
        /// A change also pushes totalSizeReadable; remainSize does the same for remainSizeReadable.
        /// </summary>
        [DataObservable]
        public long totalSize
        {
            get { return mTotalSize; }
            set
            {
                if (this.CheckUpdateData("totalSize", ref mTotalSize, value))
                {
                    this.UpdateData("totalSizeReadable", totalSizeReadable);
                }
            }
        }
        [DataObservable]
        public string totalSizeReadable { get { return Util.Generic.GetBytesReadable(totalSize); } }

        private long mRemainSize = 0L;
        [DataObservable]
        public long remainSize
        {
            get { return mRemainSize; }
            set
            {
                if (this.CheckUpdateData("remainSize", ref mRemainSize, value))
                {
                    this.UpdateData("remainSizeReadable", remainSizeReadable);
                }
            }
        }
        [DataObservable]
        public string remainSizeReadable { get { return Util.Generic.GetBytesReadable(remainSize); } }

        /// <summary>
        /// Setup waits in a coroutine because refs can only resolve their bundles once the manager
        /// has registered them.
        /// </summary>
        protected virtual void Awake()
        {
            StartCoroutine(ProcessWaitForAssetBundleInit());
        }

        /// <summary>
        /// Starts the wait again when the component is enabled before setup has completed.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (!mIsSetup)
            {
                StartCoroutine(ProcessWaitForAssetBundleInit());
            }
        }

        /// <summary>
        /// Unsubscribes from each ref and its current bundle so they no longer call into a
        /// destroyed observer.
        /// </summary>
        protected virtual void OnDestroy()
        {
            for (var i = 0; i < assetBundleRefList.Count; i++)
            {
                var bundleRef = assetBundleRefList[i];
                if (bundleRef == null) { continue; }

                bundleRef.onSetAssetBundle.Remove(OnSetAssetBundle);

                if (bundleRef.assetBundle)
                {
                    bundleRef.assetBundle.onChangeProgress.Remove(OnChangeLoadingProgress);
                    bundleRef.assetBundle.onChangeStatus.Remove(OnChangeAssetBundleStatus);
                }
            }
        }

        /// <summary>
        /// Set only after SetupAssetBundles finishes, so OnEnable knows whether the wait still
        /// needs to run.
        /// </summary>
        private bool mIsSetup = false;
        /// <summary>
        /// Resolves each ref, listens for later changes to its bundle, and subscribes right away to
        /// any bundle already resolved by passing a null old bundle. The totals are then computed
        /// once so they are correct before any event fires.
        /// </summary>
        protected virtual void SetupAssetBundles()
        {
            for (var i = 0; i < assetBundleRefList.Count; i++)
            {
                var bundleRef = assetBundleRefList[i];
                if (bundleRef == null) { continue; }

                bundleRef.Setup();

                bundleRef.onSetAssetBundle.Add(OnSetAssetBundle);

                if (bundleRef.assetBundle)
                {
                    OnSetAssetBundle(bundleRef, null);
                }
            }

            UpdateDownloadStatus();
            UpdateLoadingProgress();

            mIsSetup = true;
        }

        protected virtual IEnumerator ProcessWaitForAssetBundleInit()
        {
            // Ends at once when there is no manager, so setup then runs without one.
            while (ManagerBase<AssetBundleManager>.instance && !ManagerBase<AssetBundleManager>.instance.isInitialized)
            {
                yield return null;
            }

            if (ManagerBase<AssetBundleManager>.instance && !string.IsNullOrEmpty(assetBundlePrefix) && assetBundleRefList.Count == 0)
            {
                ManagerBase<AssetBundleManager>.instance.TraverseAssetBundles(delegate (AssetBundleInfo bundle)
                {
                    if (bundle.assetBundleName.StartsWith(assetBundlePrefix))
                    {
                        var newBundleRef = new AssetBundleRef();
                        newBundleRef.assetBundleName = bundle.assetBundleName;
                        assetBundleRefList.Add(newBundleRef);
                    }
                });
            }

            SetupAssetBundles();
        }

        /// <summary>
        /// Moves the progress and status subscriptions from the old bundle to the new one, so only
        /// the ref's current bundle is watched.
        /// </summary>
        protected virtual void OnSetAssetBundle(AssetBundleRef bundleRef, AssetBundleInfo oldAssetBundle)
        {
            if (oldAssetBundle)
            {
                oldAssetBundle.onChangeProgress.Remove(OnChangeLoadingProgress);
                oldAssetBundle.onChangeStatus.Remove(OnChangeAssetBundleStatus);
            }

            if (bundleRef.assetBundle)
            {
                bundleRef.assetBundle.onChangeProgress.Add(OnChangeLoadingProgress);
                bundleRef.assetBundle.onChangeStatus.Add(OnChangeAssetBundleStatus);
            }
        }

        protected virtual void OnChangeAssetBundleStatus(AssetBundleInfo bundle, AssetBundleInfo.Status oldStatus)
        {
            UpdateDownloadStatus();
        }

        protected virtual void OnChangeLoadingProgress(AssetBundleInfo bundle)
        {
            UpdateLoadingProgress();
        }

        /// <summary>
        /// A ref whose bundle is not resolved counts as needing download, and null refs are
        /// skipped. An empty list resets both flags to false.
        /// </summary>
        public void UpdateDownloadStatus()
        {
            if (assetBundleRefList.Count == 0)
            {
                this.needDownload = false;
                this.isDownloading = false;
                return;
            }

            var needDownload = false;
            var isDownloading = false;

            for (var i = 0; i < assetBundleRefList.Count; i++)
            {
                var bundleRef = assetBundleRefList[i];

                if (bundleRef == null) { continue; }

                if (!bundleRef.assetBundle || bundleRef.assetBundle.needDownload)
                {
                    needDownload = true;
                }

                if (bundleRef.assetBundle && bundleRef.assetBundle.isLoadingOrWaiting)
                {
                    isDownloading = true;
                }
            }
            
            this.needDownload = needDownload;
            this.isDownloading = isDownloading;
        }

        /// <summary>
        /// Divides by the full list count, so null or unresolved refs add 0 progress: three refs at
        /// 1.0, 0.5 and unresolved give 0.5. Sizes are summed over resolved bundles only.
        /// </summary>
        public void UpdateLoadingProgress()
        {
            if (assetBundleRefList.Count == 0)
            {
                loadingProgress = 0f;
                totalSize = 0L;
                remainSize = 0L;
                return;
            }

            var totalProgress = 0f;
            var totalAssetBundleSize = 0L;
            var totalRemainBundleSize = 0L;

            for (var i = 0; i < assetBundleRefList.Count; i++)
            {
                var bundleRef = assetBundleRefList[i];
                
                if (bundleRef == null || !bundleRef.assetBundle) { continue; }

                totalProgress += bundleRef.assetBundle.loadingProgress;
                totalAssetBundleSize += bundleRef.assetBundle.assetBundleSize;
                totalRemainBundleSize += bundleRef.assetBundle.remainBundleSize;
            }

            loadingProgress = totalProgress / assetBundleRefList.Count;
            totalSize = totalAssetBundleSize;
            remainSize = totalRemainBundleSize;
        }
        
        /// <summary>
        /// Each ref skips its own download request when its bundle is not resolved.
        /// </summary>
        [DataFunction]
        public void DownloadAssetBundles()
        {
            for (var i = 0; i < assetBundleRefList.Count; i++)
            {
                var bundleRef = assetBundleRefList[i];
                if (bundleRef == null) { continue; }

                bundleRef.OnClickDownload();
            }
        }
    }
}
