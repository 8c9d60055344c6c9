// Stand-in for Unity's UnityEngine.WaitForSecondsRealtime: waits the given unscaled time.
namespace UnityEngine
{
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float mWaitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (mWaitUntil < 0f)
					mWaitUntil = Time.realtimeSinceStartup + waitTime;

				if (Time.realtimeSinceStartup < mWaitUntil)
					return true;

				mWaitUntil = -1f;
				return false;
			}
		}
	}
}
