// Stand-in for Unity's UnityEngine.Handheld: the features of phones and tablets. This machine
// has no vibration motor: Vibrate does nothing, as on a device without one.
namespace UnityEngine
{
	public static class Handheld
	{
		public static void Vibrate()
		{
		}
	}
}
