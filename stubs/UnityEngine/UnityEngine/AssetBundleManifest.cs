// Stand-in for Unity's UnityEngine.AssetBundleManifest: the list of the bundles and of their
// dependencies that the platform bundle carries. The stand-in's manifest lists the bundles that
// the platform bundle's lines name, with no variants and no dependencies.
namespace UnityEngine
{
	public class AssetBundleManifest : Object
	{
		readonly string[] mBundles;

		public AssetBundleManifest(string[] bundles)
		{
			mBundles = bundles ?? new string[0];
		}

		public string[] GetAllAssetBundles()
		{
			return (string[])mBundles.Clone();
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
