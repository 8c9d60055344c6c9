// Stand-in for Unity's UnityEngine.AnimatorOverrideController: a controller asset that plays
// another controller's state machine with some clips replaced; here a controller of its own clips.
namespace UnityEngine
{
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
	}
}
