// Stand-in for Unity's UnityEngine.EventSystems.IEventSystemHandler: the base of the interfaces
// through which ExecuteEvents sends events to components.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
