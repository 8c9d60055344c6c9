// Stand-in for Unity's UnityEngine.RenderTextureFormat: the pixel formats of a RenderTexture that
// the scripts name, with Unity's numbers.
namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		RGB565 = 4,
		ARGB4444 = 5,
		Default = 7,
		ARGBFloat = 11,
		RGFloat = 12,
		RGHalf = 13,
		RFloat = 14,
		RHalf = 15,
		BGRA32 = 20,
	}
}
