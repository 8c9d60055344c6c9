// Stand-in for Unity's UnityEngine.EventType: the kinds of GUI event the scripts tell apart.
namespace UnityEngine
{
	public enum EventType
	{
		KeyDown,
		KeyUp,
		Repaint,
		Layout,
	}
}
