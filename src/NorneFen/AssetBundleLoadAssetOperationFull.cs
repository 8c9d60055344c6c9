using System;

namespace NorneFen
{
	/// <summary>
	/// Waits until the bundle has finished loading, then loads the asset from it.
	/// </summary>
	public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
	{
		private string mAssetName;
		private Type mType;

		private UnityEngine.Object mAsset;
		private bool mIsDone = false;

		public AssetBundleLoadAssetOperationFull(string assetBundleName, string assetName, Type type) : base(assetBundleName)
		{
			mAssetName = assetName;
			mType = type;
		}

		public override float Progress
		{
			get
			{
				if (mIsDone)
					return 1f;

				AssetBundleInfo bundle = assetBundle;
				return bundle ? bundle.loadingProgress : 0f;
			}
		}

		/// <summary>
		/// Done once the bundle is no longer loading or waiting: loaded, failed, or never asked
		/// for. The asset is loaded only in the first case.
		/// </summary>
		public override bool IsDone()
		{
			if (mIsDone)
				return true;

			AssetBundleInfo bundle = assetBundle;
			if (bundle && bundle.isLoadingOrWaiting)
				return false;

			if (bundle && bundle.isLoaded)
				mAsset = bundle.LoadAsset(mAssetName, mType);

			mIsDone = true;
			return true;
		}

		public override T GetAsset<T>()
		{
			return mAsset as T;
		}
	}
}
