// Stand-in for Unity's UnityEngine.RenderTextureReadWrite: whether a render texture's colours
// are read and written as linear or sRGB values.
namespace UnityEngine
{
	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2,
	}
}
