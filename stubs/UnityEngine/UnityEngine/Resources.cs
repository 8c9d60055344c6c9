// Stand-in for Unity's UnityEngine.Resources: the assets of the Resources folders, which the
// start (or a test) adds by path with UnityPlayer.AddResource; FindObjectsOfTypeAll also finds
// prefabs that were never instantiated.
using System;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = UnityPlayer.GetResource(path);
			if (asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance))
				return ((GameObject)asset).GetComponent(systemTypeInstance);

			return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.mAsset = Load(path, type);
			UnityPlayer.CompleteNextFrame(request);
			return request;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return UnityPlayer.ToTypedArray(UnityPlayer.EnumerateObjects(type, true), type);
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return (T[])FindObjectsOfTypeAll(typeof(T));
		}

		/// <summary>
		/// Does nothing in this stub, while Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Completes at once in this stub, unlike Unity, where the unload runs over later
			// frames.
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}
