// Stand-in for Unity's UnityEngine.AnimatorCullingMode: whether an Animator goes on animating
// while it is off screen.
namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
	}
}
