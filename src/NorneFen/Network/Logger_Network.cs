using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.Network
{
	/// <summary>
	/// Sends each exception logged while connected to the server as a system log, with the
	/// exception log values set at that moment (what was being sent, the tutorial step...)
	/// attached.
	/// </summary>
	public class Logger_Network : MonoBehaviour, ILogger
	{
		private static Dictionary<string, string> mExceptionLogValues = new Dictionary<string, string>();
		private static bool mIsSending = false;

		/// <summary>Sets a value sent with the exceptions logged until it is reset.</summary>
		public static void SetExceptionLogValue(string key, string value)
		{
			mExceptionLogValues[key] = value == null ? string.Empty : value;
		}

		public static void ResetExceptionLogValue(string key)
		{
			mExceptionLogValues.Remove(key);
		}

		public bool _loggerEnabled
		{
			get { return enabled && NetworkManager.instance && NetworkManager.instance.isConnected; }
		}

		protected virtual void Awake()
		{
			LogManager.AddLogger(this);
		}

		protected virtual void OnDestroy()
		{
			LogManager.RemoveLogger(this);
		}

		public void _Log(LogType logType, string condition, string stackTrace)
		{
			// An exception thrown while sending is not sent again.
			if (logType != LogType.Exception || mIsSending)
				return;

			mIsSending = true;
			try
			{
				SystemLogRequest.Send(Guid.Empty, NetworkSystemLog.FromLogType(logType), condition, stackTrace, new Dictionary<string, string>(mExceptionLogValues), null);
			}
			finally
			{
				mIsSending = false;
			}
		}
	}
}
