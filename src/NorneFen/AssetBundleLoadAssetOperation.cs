namespace NorneFen
{
	/// <summary>
	/// A load of one asset from an asset bundle; the asset is there once IsDone returns true.
	/// </summary>
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		protected AssetBundleLoadAssetOperation(string assetBundleName) : base(assetBundleName)
		{
		}

		/// <summary>
		/// Null while loading, and when the bundle or the asset could not be loaded.
		/// </summary>
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}
}
