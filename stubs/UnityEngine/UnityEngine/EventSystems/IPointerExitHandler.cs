// Stand-in for Unity's UnityEngine.EventSystems.IPointerExitHandler: receives a pointer leaving the
// object.
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
