// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: the state machine asset an
// Animator plays. The stand-in's state machine is made of its clips (settable in the stand-in,
// as the editor would build the machine): a state for each clip, named after it, the first the
// default state that the Animator starts in and goes back to when a state that does not loop
// has played once; a trigger named after a state goes to that state.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		AnimationClip[] mClips = new AnimationClip[0];

		public AnimationClip[] animationClips
		{
			get { return mClips; }
			set { mClips = value ?? new AnimationClip[0]; }
		}

		internal AnimationClip FindClip(string stateName)
		{
			foreach (AnimationClip clip in mClips)
			{
				if (clip.name == stateName)
					return clip;
			}
			return null;
		}
	}
}
