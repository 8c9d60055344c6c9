// Stand-in for Unity's UnityEngine.WrapMode: what an animation does when it reaches its end,
// with Unity's numbers.
namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
		ClampForever = 8,
	}
}
