// Stand-in for Unity's UnityEngine.Events.UnityAction: a callback with no arguments, the listener
// of a UnityEvent.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
