// Stand-in for Unity's UnityEngine.LightmapData: the textures of one baked lightmap.
namespace UnityEngine
{
	public sealed class LightmapData
	{
		public Texture2D lightmapColor { get; set; }

		public Texture2D lightmapDir { get; set; }
	}
}
