// Stand-in for Unity's UnityEngine.AnimationState: the playback of one clip in an Animation: its
// length, speed and normalized time.
namespace UnityEngine
{
	public sealed class AnimationState
	{
		/// <summary>Seconds of the clip.</summary>
		public float length { get; internal set; }

		public float speed { get; set; } = 1f;

		/// <summary>The time in the clip as a fraction of its length.</summary>
		public float normalizedTime { get; set; }
	}
}
