namespace NorneFen
{
	/// <summary>
	/// LogMon called on the message itself: <c>"text".Log()</c>.
	/// </summary>
	public static class LogMonExtension
	{
		public static void Log(this string message)
		{
			LogMon.Log(message);
		}

		public static void LogError(this string message)
		{
			LogMon.LogError(message);
		}
	}
}
