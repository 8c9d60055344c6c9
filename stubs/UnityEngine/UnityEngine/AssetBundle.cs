// Stand-in for Unity's UnityEngine.AssetBundle: a bundle loaded from downloaded bytes. The
// stand-in reads no bundle format, so every bundle it loads is empty: it names no assets and
// loads none.
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		/// <summary>
		/// An empty bundle for any bytes; null for no bytes, as for data that is not a bundle.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null || binary.Length == 0)
				return null;

			return new AssetBundle();
		}

		public string[] GetAllAssetNames()
		{
			return new string[0];
		}

		/// <summary>
		/// Null: the bundle holds no asset.
		/// </summary>
		public Object LoadAsset(string name, Type type)
		{
			return null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		/// <summary>
		/// Nothing was loaded from the bundle, so there is nothing to unload.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
