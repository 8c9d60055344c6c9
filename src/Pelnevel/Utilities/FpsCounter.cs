using UnityEngine;

namespace Pelnevel.Utilities
{
	/// <summary>
	/// Counts the frames per second: fps is the number of frames over the unscaled time they took,
	/// read again every half second.
	/// </summary>
	public class FpsCounter : SingletonMono<FpsCounter>
	{
		private const float UpdateInterval = 0.5f;

		private float mElapsed;
		private int mFrames;

		public float fps { get; private set; }

		void Update()
		{
			mElapsed += Time.unscaledDeltaTime;
			mFrames++;

			if (mElapsed >= UpdateInterval)
			{
				fps = mFrames / mElapsed;
				mFrames = 0;
				mElapsed = 0f;
			}
		}
	}
}
