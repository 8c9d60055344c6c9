// Stand-in for Unity's UnityEngine.DeviceType: the kind of device the player runs on.
namespace UnityEngine
{
	public enum DeviceType
	{
		Desktop = 3,
	}
}
