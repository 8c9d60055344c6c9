// Stand-in for Unity's UnityEngine.EventSystems.IPointerDownHandler: receives a pointer pressed on
// the object.
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
