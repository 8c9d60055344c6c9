// Stand-in for Unity's UnityEngine.AudioSettings: the audio system's clock. It runs with the
// player's unscaled time, as the audio hardware runs regardless of the time scale.
namespace UnityEngine
{
	public static class AudioSettings
	{
		/// <summary>Seconds of the audio clock, for scheduling sounds.</summary>
		public static double dspTime
		{
			get { return Time.unscaledTime; }
		}
	}
}
