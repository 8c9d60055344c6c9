// Stand-in for Unity's UnityEngine.AudioClip: a sound asset of a length; no samples are kept.
// AudioClip.Create makes one of a given number of samples (per channel) at a frequency.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int mSamples;
		int mFrequency;

		AudioClip()
		{
			UnityPlayer.Register(this);
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.mSamples = lengthSamples;
			clip.mFrequency = frequency;
			return clip;
		}

		/// <summary>In seconds.</summary>
		public float length
		{
			get { return mFrequency > 0 ? (float)mSamples / mFrequency : 0f; }
		}
	}
}
