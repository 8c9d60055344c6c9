using System.Collections;

namespace NorneFen
{
	/// <summary>
	/// A load that waits for an asset bundle. A coroutine yields it, or steps it with MoveNext and
	/// yields Current, one frame a step, until MoveNext returns false.
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		private string mAssetBundleName;

		protected AssetBundleLoadOperation(string assetBundleName)
		{
			mAssetBundleName = assetBundleName;
		}

		protected string assetBundleName
		{
			get { return mAssetBundleName; }
		}

		/// <summary>
		/// Null while the manager is gone or the bundle was never asked for.
		/// </summary>
		protected AssetBundleInfo assetBundle
		{
			get { return ManagerBase<AssetBundleManager>.instance ? ManagerBase<AssetBundleManager>.instance.GetAssetBundle(mAssetBundleName) : null; }
		}

		/// <summary>
		/// How far the load is, from 0 to 1.
		/// </summary>
		public abstract float Progress { get; }

		/// <summary>
		/// Checks the bundle again on each call, so polling IsDone alone also drives the load.
		/// </summary>
		public abstract bool IsDone();

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}
	}
}
