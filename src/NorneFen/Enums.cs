using System;

namespace NorneFen
{
	/// <summary>
	/// Inside namespace NorneFen this name hides UnityEngine.LogType, even in files that import
	/// UnityEngine.
	/// </summary>
	public enum LogType
	{
		Log = 100,
		Warning = 200,
		Assert = 300,
		Error = 400,
		Exception = 500,
		/// <summary>
		/// Set one past Exception, so it works as an exclusive upper bound.
		/// </summary>
		Max = 501,
	}

	public enum LoginBookTime
	{
		None,
		Day,
		Week,
		Month,
		Year,
		/// <summary>
		/// Max equals the number of members before it (5).
		/// </summary>
		Max,
	}

	public enum LoginStatus
	{
		None,
		WaitingConnection,
		LoggingIn,
		LoggedIn,
		LoggingOut,
	}

	public enum OptionValueType
	{
		Boolean,
		Int,
		Float,
		String,
		Selection,
	}
}
