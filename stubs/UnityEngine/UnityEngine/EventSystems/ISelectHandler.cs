// Stand-in for Unity's UnityEngine.EventSystems.ISelectHandler: receives the object becoming the
// event system's selected object.
namespace UnityEngine.EventSystems
{
	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}
}
