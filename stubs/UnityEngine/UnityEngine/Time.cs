// Stand-in for Unity's UnityEngine.Time: the frame clock. The player's clock is simulated: each
// frame lasts UnityPlayer.frameDuration seconds of unscaled time (1/60 s unless set), scaled by
// timeScale for the game time, so that runs and tests take the same steps on any machine. The
// real time since start-up goes on with the frames and with the app's pauses in the background.
namespace UnityEngine
{
	public static class Time
	{
		internal static float sTime;
		internal static float sDeltaTime;
		internal static float sUnscaledTime;
		internal static float sUnscaledDeltaTime;
		internal static double sRealtime;
		internal static int sFrameCount;
		internal static float sLevelLoadTime;
		static float sTimeScale = 1f;

		public static float time { get { return sTime; } }

		public static float deltaTime { get { return sDeltaTime; } }

		public static float smoothDeltaTime { get { return sDeltaTime; } }

		public static float unscaledTime { get { return sUnscaledTime; } }

		public static float unscaledDeltaTime { get { return sUnscaledDeltaTime; } }

		public static float realtimeSinceStartup { get { return (float)sRealtime; } }

		public static float timeSinceLevelLoad { get { return sTime - sLevelLoadTime; } }

		public static float fixedTime { get { return sTime; } }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static int frameCount { get { return sFrameCount; } }

		public static float timeScale
		{
			get { return sTimeScale; }
			set { sTimeScale = value < 0f ? 0f : value; }
		}

		public static int captureFramerate { get; set; }
	}
}
