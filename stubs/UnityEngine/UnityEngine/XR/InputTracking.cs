// Stand-in for Unity's UnityEngine.XR.InputTracking: the tracking of a headset. This player has
// none, so there is nothing to recenter.
namespace UnityEngine.XR
{
	public static class InputTracking
	{
		public static void Recenter()
		{
		}
	}
}
