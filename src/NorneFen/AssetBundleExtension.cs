using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Names around the asset bundles: the platform they are built and served for, and the
	/// bundles the platform manifest lists.
	/// </summary>
	public static class AssetBundleExtension
	{
		/// <summary>
		/// The platform name that the bundles carry, which is PlatformManager's platform name; the
		/// running platform's name while there is none.
		/// </summary>
		public static string GetPlatformName()
		{
			if (ManagerBase<PlatformManager>.instance && !string.IsNullOrEmpty(ManagerBase<PlatformManager>.instance.platformName))
				return ManagerBase<PlatformManager>.instance.platformName;

			return Application.platform.ToString();
		}

		/// <summary>
		/// Feeds the AssetBundleName attribute's picker; null until the platform manifest is
		/// loaded.
		/// </summary>
		public static List<string> GetAssetBundleNames()
		{
			AssetBundleManager manager = ManagerBase<AssetBundleManager>.instance;
			if (!manager || !manager.platformAssetBundleManifest)
				return null;

			return new List<string>(manager.platformAssetBundleManifest.GetAllAssetBundles());
		}
	}
}
