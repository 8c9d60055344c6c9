// Stand-in for Unity's UnityEngine.EventSystems.IPointerUpHandler: receives the release of a
// pointer pressed on the object.
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
