// Stand-in for Unity's UnityEngine.Animation: the legacy clip player. No clip is ever added to
// one here, so an Animation has no states: it keeps its wrap mode, plays nothing and never
// counts as playing, and animation[name] is null, as for a clip that was never added.
namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		public WrapMode wrapMode { get; set; }

		/// <summary>The state of the clip of that name; null, as no clip has been added.</summary>
		public AnimationState this[string name]
		{
			get { return null; }
		}

		public bool isPlaying
		{
			get { return false; }
		}

		/// <summary>Plays the default clip; there is none, so nothing plays.</summary>
		public bool Play()
		{
			return false;
		}

		/// <summary>Plays the clip of that name; there is none, so nothing plays.</summary>
		public bool Play(string animation)
		{
			return false;
		}

		public void Stop()
		{
		}

		public void Rewind()
		{
		}
	}
}
