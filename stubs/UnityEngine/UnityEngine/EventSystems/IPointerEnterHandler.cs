// Stand-in for Unity's UnityEngine.EventSystems.IPointerEnterHandler: receives a pointer coming
// over the object.
namespace UnityEngine.EventSystems
{
	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}
}
