// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData: the data an event carries to its
// handlers, made for the event system it belongs to.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}
}
