// Stand-in for Unity's UnityEngine.EventSystems.IDeselectHandler: receives the object ceasing to be
// the event system's selected object.
namespace UnityEngine.EventSystems
{
	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}
}
