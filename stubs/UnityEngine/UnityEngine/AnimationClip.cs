// Stand-in for Unity's UnityEngine.AnimationClip: an animation an Animator's state plays. It has
// no curves: it keeps its name, its length (settable in the stand-in, as no curves give it),
// whether it loops (its wrap mode) and the events it sends as it plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> mEvents = new List<AnimationEvent>();

		/// <summary>Seconds of one pass.</summary>
		public float length { get; set; }

		/// <summary>WrapMode.Loop for a clip that plays on in passes.</summary>
		public WrapMode wrapMode { get; set; }

		public bool isLooping
		{
			get { return wrapMode == WrapMode.Loop; }
		}

		public void AddEvent(AnimationEvent evt)
		{
			mEvents.Add(evt);
		}
	}
}
