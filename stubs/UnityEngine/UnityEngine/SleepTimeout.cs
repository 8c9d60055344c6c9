// Stand-in for Unity's UnityEngine.SleepTimeout: the special values of Screen.sleepTimeout, with
// Unity's numbers.
namespace UnityEngine
{
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
