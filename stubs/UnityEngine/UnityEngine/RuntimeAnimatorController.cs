// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: the state machine asset an
// Animator plays. The stand-in has no state machines: it is only a reference.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}
