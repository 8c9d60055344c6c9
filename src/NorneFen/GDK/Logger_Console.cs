/*
 * Forwards log entries to the console manager as pooled text items, one per configured console
 * entry. It registers with LogManager in Awake and unregisters in OnDestroy; while no
 * ConsoleManager instance exists, entries are dropped. Each entry's condition or exception text is
 * wrapped in a rich-text color tag and sent only to the named console.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public class Logger_Console : MonoBehaviour, ILogger
	{
		//--------------------------------------------------------------------------------
		// Declaration

		[System.Serializable]
		public class ConsoleType
		{
			public string		consoleName;
			public LogType		logLevel = LogType.Warning;
		}

		//--------------------------------------------------------------------------------
		// Members

		private static System.Text.StringBuilder	sb = new System.Text.StringBuilder();
		public List<ConsoleType>					consoleTypes = new List<ConsoleType>();


		//--------------------------------------------------------------------------------
		// Properties

		public bool _loggerEnabled
		{
			get { return enabled; }
		}

		//--------------------------------------------------------------------------------
		// Methods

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
			if (!ConsoleManager.instance) return;

			for (int i = 0; i < consoleTypes.Count; ++i)
			{
				string consoleName = consoleTypes[i].consoleName;
				LogType logLevel = consoleTypes[i].logLevel;
				// Skips console entries whose logLevel compares above the incoming LogType by enum
				// value, so each console entry has its own threshold.
				if (logType < logLevel) continue;
				// Each console gets its own pooled item, because every AddConsoleItem call
				// re-stamps the item's sequence and console tags.
				var item = ObjectPoolManager.New<ConsoleItemText>();
				// The builder is a shared static, so it is reset before each message.
				sb.Length = 0;
				switch (logType)
				{
				case LogType.Warning:
					item.text = StringBuilderExtensions.ToString_GC(sb.Append("<color=#00ff00>").Append(condition).Append("</color>"));
					break;
				// Error and Exception get a different color tag from the other types.
				case LogType.Error:
				case LogType.Exception:
					item.text = StringBuilderExtensions.ToString_GC(sb.Append("<color=#ff0000>").Append(condition).Append("</color>"));
					break;
				case LogType.Log:
					item.text = StringBuilderExtensions.ToString_GC(sb.Append("<color=#00ff00>").Append(condition).Append("</color>"));
					break;
				default:
					item.text = StringBuilderExtensions.ToString_GC(sb.Append("<color=#00ff00>").Append(condition).Append("</color>"));
					break;
				}

				// Tagging with a single name keeps the item off the other consoles.
				ConsoleManager.instance.AddConsoleItem(item, consoleName);
			}
		}

		/// <summary>
		/// Exceptions skip the logLevel filter that the other overload makes.
		/// </summary>
		public void _Log(System.Exception exception, Object context)
		{
			if (!ConsoleManager.instance) return;

			for (int i = 0; i < consoleTypes.Count; ++i)
			{
				var consoleName = consoleTypes[i].consoleName;
				var logLevel = consoleTypes[i].logLevel;
				var item = ObjectPoolManager.New<ConsoleItemText>();
				sb.Length = 0;
				item.text = StringBuilderExtensions.ToString_GC(sb.Append("<color=#ff0000>").Append(exception).Append("</color>"));
				ConsoleManager.instance.AddConsoleItem(item, consoleName);
			}
		}
	}
}
