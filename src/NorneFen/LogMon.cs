using System;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// The framework's log: every call goes to the Unity log through UnityEngine.Debug, from which
	/// LogManager hands it on to the registered loggers (console, admin, server system log).
	/// </summary>
	public static class LogMon
	{
		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static void Log(object message, UnityEngine.Object context)
		{
			Debug.Log(message, context);
		}

		public static void LogWarning(object message)
		{
			Debug.LogWarning(message);
		}

		public static void LogWarning(object message, UnityEngine.Object context)
		{
			Debug.LogWarning(message, context);
		}

		public static void LogError(object message)
		{
			Debug.LogError(message);
		}

		public static void LogError(object message, UnityEngine.Object context)
		{
			Debug.LogError(message, context);
		}

		public static void LogException(Exception exception)
		{
			Debug.LogException(exception);
		}

		public static void LogException(Exception exception, UnityEngine.Object context)
		{
			Debug.LogException(exception, context);
		}

		public static void LogAssert(object message)
		{
			Debug.LogAssertion(message);
		}
	}
}
