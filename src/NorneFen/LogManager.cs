using System.Collections.Generic;
using UnityEngine;
using NorneFen.Network;

namespace NorneFen
{
	/// <summary>
	/// Holds the loggers and hands every message of the Unity log to each enabled one.
	/// </summary>
	public static class LogManager
	{
		/// <summary>
		/// Template instances add system logs only up to this level; Debug logs are dropped by
		/// default.
		/// </summary>
		public static NetworkSystemLogLevel templateInstanceSystemLogLevel = NetworkSystemLogLevel.Information;

		private static List<ILogger> mLoggers = new List<ILogger>();
		private static bool mIsLogging = false;

		static LogManager()
		{
			Application.logMessageReceived += OnLogMessageReceived;
		}

		public static void AddLogger(ILogger logger)
		{
			if (logger == null || mLoggers.Contains(logger))
				return;

			mLoggers.Add(logger);
		}

		public static void RemoveLogger(ILogger logger)
		{
			mLoggers.Remove(logger);
		}

		/// <summary>
		/// A log written by a logger while it handles a log (a system log request that logs its
		/// own sending, for example) is not handed on again, so loggers cannot loop.
		/// </summary>
		private static void OnLogMessageReceived(string condition, string stackTrace, UnityEngine.LogType unityLogType)
		{
			if (mIsLogging || mLoggers.Count == 0)
				return;

			// NorneFen's LogType names the same kinds as Unity's, with its own values.
			LogType logType = (LogType)System.Enum.Parse(typeof(LogType), unityLogType.ToString());
			mIsLogging = true;
			try
			{
				// A copy is walked, so a logger may add or remove loggers while it logs.
				ILogger[] loggers = mLoggers.ToArray();
				for (int i = 0; i < loggers.Length; ++i)
				{
					ILogger logger = loggers[i];
					// A destroyed MonoBehaviour logger that did not remove itself is dropped.
					var unityObject = logger as Object;
					if (!ReferenceEquals(unityObject, null) && !unityObject)
					{
						mLoggers.Remove(logger);
						continue;
					}

					try
					{
						if (logger._loggerEnabled)
							logger._Log(logType, condition, stackTrace);
					}
					catch (System.Exception exception)
					{
						// Written to the Unity log only: the loggers are not called again from here.
						Debug.LogException(exception);
					}
				}
			}
			finally
			{
				mIsLogging = false;
			}
		}
	}
}
