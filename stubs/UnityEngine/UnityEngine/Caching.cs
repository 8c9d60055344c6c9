// Stand-in for Unity's UnityEngine.Caching: the cache of downloaded asset bundles. The stand-in
// keeps no downloaded bundles, so there is nothing to clear.
namespace UnityEngine
{
	public static class Caching
	{
		/// <summary>Whether the cache was cleared: always, as it is empty.</summary>
		public static bool ClearCache()
		{
			return true;
		}
	}
}
