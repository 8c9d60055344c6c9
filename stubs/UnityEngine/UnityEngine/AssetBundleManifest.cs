// Stand-in for Unity's UnityEngine.AssetBundleManifest: the list of the bundles and of their
// dependencies that the platform bundle carries. Stand-in bundles hold no assets, so no manifest
// is loaded from one; as a plain holder it lists nothing.
namespace UnityEngine
{
	public class AssetBundleManifest : Object
	{
		public string[] GetAllAssetBundles()
		{
			return new string[0];
		}

		public string[] GetAllAssetBundlesWithVariant()
		{
			return new string[0];
		}

		public string[] GetAllDependencies(string assetBundleName)
		{
			return new string[0];
		}
	}
}
