// Stand-in for Unity's UnityEngine.AnimationEvent: a message that a clip sends to the scripts of
// its Animator's game object when its time in the clip passes.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		/// <summary>The name of the method called.</summary>
		public string functionName { get; set; }

		/// <summary>Seconds from the start of the clip.</summary>
		public float time { get; set; }
	}
}
