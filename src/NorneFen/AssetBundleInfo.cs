using System.Collections;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// One asset bundle of the AssetBundleManager, on its own child object: downloaded with WWW
	/// from the manager's download URL and loaded from the downloaded bytes. The platform bundle,
	/// named after the platform, carries the manifest that lists the bundles and their
	/// dependencies.
	/// </summary>
	public class AssetBundleInfo : DataContainer
	{
		public enum Status
		{
			None,
			Waiting,
			Loading,
			Loaded,
			LoadingFailed,
		}

		public string assetBundleName;
		/// <summary>
		/// Download size in bytes, as the summary or the server gives it.
		/// </summary>
		public long assetBundleSize;
		/// <summary>
		/// The bundle that holds the manifest; the platform bundle points at itself.
		/// </summary>
		public AssetBundleInfo platformAssetBundle;

		public EventDelegates1<AssetBundleInfo> onChangeProgress = new EventDelegates1<AssetBundleInfo>();
		/// <summary>
		/// Raised with the status before the change.
		/// </summary>
		public EventDelegates2<AssetBundleInfo, Status> onChangeStatus = new EventDelegates2<AssetBundleInfo, Status>();

		public AssetBundle assetBundle { get; private set; }
		/// <summary>
		/// Loaded from the platform bundle only; null on every other bundle.
		/// </summary>
		public AssetBundleManifest assetBundleManifest { get; private set; }
		/// <summary>
		/// Why the last load failed; null after a load that succeeded.
		/// </summary>
		public string loadingError { get; private set; }

		private Status mStatus = Status.None;
		[DataObservable]
		public Status status
		{
			get { return mStatus; }
			private set
			{
				if (mStatus == value)
					return;

				Status oldStatus = mStatus;
				mStatus = value;

				this.UpdateData("status", mStatus);
				onChangeStatus.Invoke(this, oldStatus);
			}
		}

		private float mLoadingProgress = 0f;
		[DataObservable]
		public float loadingProgress
		{
			get { return mLoadingProgress; }
			private set
			{
				if (this.CheckUpdateData("loadingProgress", ref mLoadingProgress, value))
					onChangeProgress.Invoke(this);
			}
		}

		public bool isPlatformAssetBundle { get { return platformAssetBundle == this; } }
		public bool isLoaded { get { return mStatus == Status.Loaded; } }
		public bool isLoadingOrWaiting { get { return mStatus == Status.Loading || mStatus == Status.Waiting; } }
		/// <summary>
		/// Nothing is kept between runs, so a bundle needs downloading until it is loaded.
		/// </summary>
		public bool needDownload { get { return !isLoaded; } }
		public long remainBundleSize { get { return isLoaded ? 0L : (long)(assetBundleSize * (1f - mLoadingProgress)); } }

		private Coroutine mLoadProcess;
		private WWW mWWW;

		/// <summary>
		/// Downloads and loads the bundle again, after delay seconds. A load on its way goes on
		/// unless force starts it over. A bundle loaded before is unloaded first, with its loaded
		/// objects when unloadAllLoadedObjects is set. With loadDependencies, the bundles the
		/// manifest names as its dependencies are loaded too.
		/// </summary>
		public void LoadAssetBundle(bool loadDependencies, bool force, bool unloadAllLoadedObjects, float delay)
		{
			if (!force && isLoadingOrWaiting)
				return;

			if (mLoadProcess != null)
			{
				StopCoroutine(mLoadProcess);
				mLoadProcess = null;
			}
			if (mWWW != null)
			{
				mWWW.Dispose();
				mWWW = null;
			}

			loadingProgress = 0f;
			status = Status.Waiting;
			mLoadProcess = StartCoroutine(ProcessLoadAssetBundle(loadDependencies, unloadAllLoadedObjects, delay));
		}

		private IEnumerator ProcessLoadAssetBundle(bool loadDependencies, bool unloadAllLoadedObjects, float delay)
		{
			if (delay > 0f)
				yield return new WaitForSeconds(delay);

			AssetBundleManager manager = ManagerBase<AssetBundleManager>.instance;

			// Waits while the manager already loads as many bundles as it allows at once.
			while (manager && manager.needWaitingLoadAssetBundle)
			{
				yield return null;
			}

			if (assetBundle)
			{
				assetBundle.Unload(unloadAllLoadedObjects);
				assetBundle = null;
				assetBundleManifest = null;
			}

			loadingError = null;
			status = Status.Loading;

			if (!manager)
			{
				EndLoading("no AssetBundleManager");
				yield break;
			}

			if (loadDependencies && !isPlatformAssetBundle && platformAssetBundle && platformAssetBundle.assetBundleManifest)
			{
				string[] dependencies = platformAssetBundle.assetBundleManifest.GetAllDependencies(assetBundleName);
				for (int i = 0; i < dependencies.Length; i++)
				{
					manager.LoadAssetBundle(dependencies[i], false);
				}
			}

			string url = manager.downloadURL + assetBundleName;
			mWWW = new WWW(url);
			while (!mWWW.isDone)
			{
				loadingProgress = mWWW.progress;
				yield return null;
			}

			string error = mWWW.error;
			byte[] bytes = mWWW.bytes;
			mWWW.Dispose();
			mWWW = null;

			if (!string.IsNullOrEmpty(error))
			{
				loadingError = error + " (" + url + ")";
				mLoadProcess = null;
				status = Status.LoadingFailed;

				// The manager logs the error and tries again after its retry delay.
				manager.OnErrorLoadingAssetBundle(this);
				yield break;
			}

			assetBundle = AssetBundle.LoadFromMemory(bytes);
			if (!assetBundle)
			{
				EndLoading("not an AssetBundle (" + url + ")");
				yield break;
			}

			if (isPlatformAssetBundle)
			{
				assetBundleManifest = assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
				// The manager knows each bundle that the manifest lists before it is downloaded.
				string[] bundles = assetBundleManifest ? assetBundleManifest.GetAllAssetBundles() : new string[0];
				for (int i = 0; i < bundles.Length; i++)
					manager.GetAssetBundle(bundles[i], true);
			}

			EndLoading(null);
		}

		/// <summary>
		/// Ends a load as loaded, or as failed with the error, and reports it to the manager.
		/// </summary>
		private void EndLoading(string error)
		{
			mLoadProcess = null;
			loadingError = error;

			if (string.IsNullOrEmpty(error))
			{
				loadingProgress = 1f;
				status = Status.Loaded;
			}
			else
			{
				status = Status.LoadingFailed;
			}

			// The manager may start the next try from here.
			if (ManagerBase<AssetBundleManager>.instance)
				ManagerBase<AssetBundleManager>.instance._LoadedAssetBundle(this);
		}

		public Object LoadAsset(string assetName, System.Type type)
		{
			return assetBundle ? assetBundle.LoadAsset(assetName, type) : null;
		}

		public void DrawAdmin()
		{
			UnityGUI.Label(assetBundleName, status.ToString() + " " + loadingProgress.ToString("P0") + " " + Util.Generic.GetBytesReadable(assetBundleSize) + (string.IsNullOrEmpty(loadingError) ? string.Empty : " " + loadingError));
		}
	}
}
