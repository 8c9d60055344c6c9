// Stand-in for Unity's UnityEngine.LightmapSettings: the lightmaps and light probes that the
// renderers of the loaded scenes use.
namespace UnityEngine
{
	public static class LightmapSettings
	{
		static LightmapData[] sLightmaps = new LightmapData[0];

		/// <summary>A copy of the list; setting null empties it.</summary>
		public static LightmapData[] lightmaps
		{
			get { return (LightmapData[])sLightmaps.Clone(); }
			set { sLightmaps = value != null ? (LightmapData[])value.Clone() : new LightmapData[0]; }
		}

		public static LightProbes lightProbes { get; set; }
	}
}
