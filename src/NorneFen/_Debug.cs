namespace NorneFen
{
	/// <summary>
	/// Debug hooks that code under watch calls; each logs where it was called from.
	/// </summary>
	public static class _Debug
	{
		/// <summary>
		/// Called where a watched Timer changes its update time.
		/// </summary>
		public static void Timer()
		{
			LogMon.Log("<color=#ff7f7f>_Debug.Timer()</color>\n" + System.Environment.StackTrace);
		}
	}
}
