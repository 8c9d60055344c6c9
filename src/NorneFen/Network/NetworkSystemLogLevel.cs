namespace NorneFen.Network
{
	/// <summary>
	/// Severity of a system log sent to the server, as the syslog severity codes 0 (Emergency) to
	/// 7 (Debug): a lower value is more severe. None (-1) is below every level, so a log of level
	/// None is never sent and a threshold of None lets no log through.
	/// </summary>
	public enum NetworkSystemLogLevel
	{
		None = -1,
		/// <summary>System is unusable.</summary>
		Emergency = 0,
		/// <summary>Action must be taken immediately.</summary>
		Alert = 1,
		/// <summary>Critical conditions.</summary>
		Critical = 2,
		/// <summary>Error conditions.</summary>
		Error = 3,
		/// <summary>Warning conditions.</summary>
		Warning = 4,
		/// <summary>Normal but significant condition.</summary>
		Notice = 5,
		/// <summary>Informational messages.</summary>
		Information = 6,
		/// <summary>Debug-level messages.</summary>
		Debug = 7,
	}
}
