// Stand-in for Unity's UnityEngine.EventSystems.IBeginDragHandler: receives the start of a drag
// of the object by a pointer.
namespace UnityEngine.EventSystems
{
	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}
}
