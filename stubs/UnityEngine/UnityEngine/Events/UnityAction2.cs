// Stand-in for Unity's UnityEngine.Events.UnityAction<T0, T1>: a callback with two arguments, the
// listener of a UnityEvent<T0, T1> (SceneManager.sceneLoaded takes one of Scene and LoadSceneMode).
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
