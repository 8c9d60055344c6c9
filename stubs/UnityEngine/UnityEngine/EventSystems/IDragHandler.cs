// Stand-in for Unity's UnityEngine.EventSystems.IDragHandler: receives a pointer moving while it
// drags the object.
namespace UnityEngine.EventSystems
{
	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
