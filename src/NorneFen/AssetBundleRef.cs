/*
 * Serializable reference to an asset bundle by name. It resolves the AssetBundleInfo lazily
 * through the manager and notifies listeners when the resolved bundle changes. It also listens to
 * the manager's static onAddAssetBundle event, so a bundle registered later is picked up and
 * pushed to observers.
 */
using System;
using UnityEngine;

namespace NorneFen
{
    [Serializable]
    public class AssetBundleRef : IDataContainer
    {
        [AssetBundleName]
        public string assetBundleName;

        private AssetBundleInfo mAssetBundle;
        [DataObservable]
        public AssetBundleInfo assetBundle
        {
            // Without a manager, the cached bundle is returned unchanged. Otherwise it resolves
            // when nothing is cached or the cached bundle's name no longer matches
            // assetBundleName. The lookup never creates a bundle, so the result can be null.
            // onSetAssetBundle fires with the previous bundle whenever the result changes.
            get
            {
                if (!ManagerBase<AssetBundleManager>.instance) { return mAssetBundle; }

                var oldAssetBundle = mAssetBundle;

                if (!mAssetBundle && !string.IsNullOrEmpty(assetBundleName))
                {
                    mAssetBundle = ManagerBase<AssetBundleManager>.instance.GetAssetBundle(assetBundleName);
                }
                else if (mAssetBundle && mAssetBundle.assetBundleName != assetBundleName)
                {
                    mAssetBundle = ManagerBase<AssetBundleManager>.instance.GetAssetBundle(assetBundleName);
                }
                
                if (mAssetBundle != oldAssetBundle)
                {
                    onSetAssetBundle.Invoke(this, oldAssetBundle);
                }

                return mAssetBundle;
            }
        }
        public EventDelegates2<AssetBundleRef, AssetBundleInfo> onSetAssetBundle = new EventDelegates2<AssetBundleRef, AssetBundleInfo>();
        private readonly Action<AssetBundleInfo> mOnAddAssetBundleHandler;
         
        public AssetBundleRef()
        {
            // The static event holds only a weak reference to this object, so the subscription
            // does not keep it alive; the finalizer removes the handler.
            var weakSelf = new WeakReference(this);
            mOnAddAssetBundleHandler = info =>
            {
                var self = weakSelf.Target as AssetBundleRef;
                if (self != null) { self.OnAddAssetBundle(info); }
            };
            AssetBundleManager.onAddAssetBundle.Add(mOnAddAssetBundleHandler.Invoke);
        }

        ~AssetBundleRef()
        {
            AssetBundleManager.onAddAssetBundle.Remove(mOnAddAssetBundleHandler.Invoke);
        }

        protected virtual void OnAddAssetBundle(AssetBundleInfo addedAssetBundle)
        {
            if (addedAssetBundle.assetBundleName == assetBundleName)
            {
                this.UpdateData("assetBundle", assetBundle);
            }
        }

        public void Setup()
        {
            this.UpdateData("assetBundle", assetBundle);
        }

        [DataFunction]
        public void OnClickDownload()
        {
            if (!assetBundle) { return; }

            assetBundle.LoadAssetBundle(true, false, false, 0f);
        }
    }
}
