// Stand-in for Unity's UnityEngine.AssetBundle: a bundle loaded from downloaded bytes. The
// stand-in reads no bundle format and loads no assets; its plainest form is text, one name a
// line: the platform bundle's lines are the bundles its manifest (the asset of that type) lists.
using System;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string[] mLines;

		/// <summary>
		/// The bundle of any bytes; null for no bytes, as for data that is not a bundle.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null || binary.Length == 0)
				return null;

			return new AssetBundle { mLines = Encoding.UTF8.GetString(binary).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) };
		}

		public string[] GetAllAssetNames()
		{
			return new string[0];
		}

		/// <summary>
		/// The manifest that the bundle's lines make, for that type; else null: no other asset is
		/// loaded.
		/// </summary>
		public Object LoadAsset(string name, Type type)
		{
			return type == typeof(AssetBundleManifest) ? new AssetBundleManifest(mLines) : null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		/// <summary>
		/// Nothing was loaded from the bundle, so there is nothing to unload.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
