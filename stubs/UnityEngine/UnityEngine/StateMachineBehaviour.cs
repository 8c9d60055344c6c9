// Stand-in for Unity's UnityEngine.StateMachineBehaviour: a script on a state of an animator
// state machine, told when the state is entered and on each frame it runs. The stand-in's
// states (its controllers' clips) carry no scripts, so these are called only by whoever holds
// the script.
namespace UnityEngine
{
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
