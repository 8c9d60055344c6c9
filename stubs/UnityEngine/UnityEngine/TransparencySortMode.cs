// Stand-in for Unity's UnityEngine.TransparencySortMode: how a camera orders transparent objects.
namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Default = 0,
	}
}
