// Stand-in for Unity's UnityEngine.AudioSource: plays a clip. No sound is made, but the source
// keeps its clip and settings and counts as playing from Play (or its scheduled start) for the
// clip's length at its pitch, on the audio clock, or until stopped; a looping one plays on. It
// does not play while it is disabled or its game object is inactive.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip mClip;
		float mVolume = 1f;
		float mPitch = 1f;
		bool mPlaying;
		double mStart;

		public AudioClip clip
		{
			get { return mClip; }
			set
			{
				if (mClip == value)
					return;
				mClip = value;
				mPlaying = false;
			}
		}

		/// <summary>From 0 to 1.</summary>
		public float volume
		{
			get { return mVolume; }
			set { mVolume = Mathf.Clamp01(value); }
		}

		/// <summary>How fast the clip plays, from -3 to 3.</summary>
		public float pitch
		{
			get { return mPitch; }
			set
			{
				float played = elapsed;
				mPitch = Mathf.Clamp(value, -3f, 3f);
				if (mPlaying)
					Restart(played);
			}
		}

		public bool loop { get; set; }

		/// <summary>Seconds of clip played since the start, at the pitch.</summary>
		float elapsed
		{
			get
			{
				double seconds = AudioSettings.dspTime - mStart;
				return seconds > 0 ? (float)seconds * Mathf.Abs(mPitch) : 0f;
			}
		}

		void Restart(float played)
		{
			mStart = AudioSettings.dspTime - (mPitch != 0f ? played / Mathf.Abs(mPitch) : 0f);
		}

		public bool isPlaying
		{
			get
			{
				if (!mPlaying || !mClip || !isActiveAndEnabled)
					return false;
				if (!loop && elapsed >= mClip.length)
					mPlaying = false;
				return mPlaying;
			}
		}

		/// <summary>The position in the clip, in seconds.</summary>
		public float time
		{
			get
			{
				if (!isPlaying)
					return 0f;
				float length = mClip.length;
				return loop && length > 0f ? elapsed % length : elapsed;
			}
			set
			{
				if (mPlaying)
					Restart(Mathf.Max(0f, value));
			}
		}

		public void Play()
		{
			PlayScheduled(AudioSettings.dspTime);
		}

		/// <summary>Plays from the start at that time of the audio clock.</summary>
		public void PlayScheduled(double time)
		{
			if (!mClip || !isActiveAndEnabled)
				return;
			mPlaying = true;
			mStart = time;
		}

		public void Stop()
		{
			mPlaying = false;
		}
	}
}
