// Stand-in for Unity's UnityEngine.Events.UnityAction<T0>: a callback with one argument, the
// listener of a UnityEvent<T0>.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}
