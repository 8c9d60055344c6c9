// Stand-in for Unity's UnityEngine.Screen: the player's window, 1280 by 720 pixels unless the
// start or a test sets another size, and when the device may dim it.
namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>In pixels; settable in the stand-in, as the player's window is.</summary>
		public static int width { get; set; } = 1280;

		/// <summary>In pixels; settable in the stand-in, as the player's window is.</summary>
		public static int height { get; set; } = 720;

		/// <summary>Seconds of inactivity before the screen dims, or a SleepTimeout value.</summary>
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
