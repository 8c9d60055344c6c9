using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Newtonsoft.Json;
using Facebook.Unity;

namespace NorneFen.Network
{
	//*** logging title/message is same as Logstash's template ***
	//### system logging ###
	//[Linux Syslog Facility & Severity]
	//- severity(level) codes
	//0 - Emergency: system is unusable
	//1 - Alert: action must be taken immediately
	//2 - Critical: critical conditions
	//3 - Error: error conditions
	//4 - Warning: warning conditions
	//5 - Notice: normal but significant condition
	//6 - Informational: informational messages
	//7 - Debug: debug-level messages
	//serialized by Newtonsoft Json.NET
	[JsonObject(MemberSerialization.OptIn)]
	public class NetworkSystemLog
	{
		//to prevent large memory retention, serializing max 16K array(systemLogs) in NetworkSystemLogs
		public const int JSON_OVERHEAD_SIZE = 400;

		//draining id
		[JsonProperty]
		public int id;

		//time
		[JsonProperty]
		public DateTime time;
		
		//level for alarm
		[JsonProperty]
		public NetworkSystemLogLevel level;
		
		//insert #tag for searching log to the first character of name in your device.
		[JsonProperty]
		public string name;
		
		//insert full error stack in errorDescription in your device
		[JsonProperty]
		public string desc;

		//get multiple values by level
		[JsonProperty]
		public Dictionary<string, string> values = new Dictionary<string, string>();
		/// <summary>
		/// Estimated serialized size in characters, set only by UpdateLog; NetworkSystemLogs sums
		/// it to cap each upload batch.
		/// </summary>
		public int logSize { get; private set; }

		/// <summary>
		/// Maps a Unity log type onto the syslog-style level; any unlisted type falls back to
		/// Notice.
		/// </summary>
		public static NetworkSystemLogLevel FromLogType(LogType logType)
		{
			switch (logType)
			{
				case LogType.Log:
					return NetworkSystemLogLevel.Information;
				case LogType.Warning:
					return NetworkSystemLogLevel.Warning;
				case LogType.Error:
					return NetworkSystemLogLevel.Error;
				case LogType.Exception:
					return NetworkSystemLogLevel.Critical;
				case LogType.Assert:
					return NetworkSystemLogLevel.Alert;
			}
			return NetworkSystemLogLevel.Notice;
		}

		//send by NetworkManager
		public static NetworkSystemLog NewLog()
		{
			// Instances come from the object pool, so every field must be reset in Dispose before
			// reuse.
			return ObjectPoolManager.New<NetworkSystemLog>(int.MaxValue);
		}
		
		public NetworkSystemLog AddLogValue(string key, string value)
		{
			// A duplicate key keeps the first value and only warns, so chained calls never throw.
			if (values.ContainsKey(key))
			{
				LogMon.LogWarning("NetworkSystemLog.AddLogValue() warning : duplicate key ("+key+") !!!");
				return this;
			}
			
			// The shared dummy log is never filled, so callers can chain onto it without growing
			// its dictionary.
			if (this == TemplateInstanceExtension.dummyLog)
				return this;//ignore
			
			if (key == null)
				return this;//ignore
			
			// Null values are stored as empty so UpdateLog and serialization can read Length
			// without a null check.
			if (value == null)
				value = string.Empty;
			
			values.Add(key, value);
			return this;
		}
		
		public NetworkSystemLog AddLogValues(INetworkSystemLogger logger, string key = "Item")
		{
			if (this == TemplateInstanceExtension.dummyLog)
				return this;//ignore

			// With no logger the key is still recorded with an empty value, so the field appears
			// in the log.
			if (logger == null)
				values.Add(key, string.Empty);
			else
				logger.AddSystemLogValue(this, key);
			return this;
		}
		
		public void UpdateLog()
		{
			//To keep serializing data to 16KB, the core mechanism in NetworkSystemLogs.
			logSize = JSON_OVERHEAD_SIZE + name.Length + (desc == null ? 0 : desc.Length);

			foreach (var pair in values) {
				// Each pair costs its key and value lengths plus 50, e.g. key "map" and value
				// "forest" add 3 + 6 + 50 = 59.
				logSize += pair.Value.Length + pair.Key.Length + 50;
			}
		}
		
		public override string ToString()
		{
			return string.Format("{0} ({1}) : {2}\n{3}", name, time, string.IsNullOrEmpty(desc) ? string.Empty : desc, JsonDotNetHelper.ToJson(values, null, false));
		}

		public void Dispose()
		{
			// Reset to defaults before returning to the pool so a reused log carries nothing from
			// its last use.
			id = 0;
			time = DateTime.MinValue;
			level = NetworkSystemLogLevel.Emergency;
			name = null;
			desc = null;
			values.Clear();
			logSize = 0;

			ObjectPoolManager.Return(this);
		}
	}
	
	//logger should keep the remote system log in its memory
	//and tries to send it to the logging server at regular intervals. 
	//Buffering log events is vital, to have a general local error-logging fault-tolerance, and to regulate high-volume log events.
	[JsonObject(MemberSerialization.OptIn)]
	public class NetworkSystemLogs
	{
		/// <summary>
		/// Starting budget for the JSON wrapper around the array before any log is counted.
		/// </summary>
		public const int BASE_LOG_SIZE = 128;
		public const int MAX_SERIALIZING_LOG_SIZE = 16384;
		
		/// <summary>
		/// Holds every buffered log; _systemLogs is only the batch picked for one serialization.
		/// </summary>
		public List<NetworkSystemLog> allSystemLogs = new List<NetworkSystemLog>();
		public List<NetworkSystemLog> _systemLogs = new List<NetworkSystemLog>();
		public int currentLogId = 1;

		[JsonProperty]
		public List<NetworkSystemLog> systemLogs
		{
			//serialize as soon as possible (effects for PartyCraft network quality)
			get
			{
				// Takes logs in order until the running size reaches 16384, e.g. 128 + 9000 + 8000
				// stops before the second log.
				int baseSize = BASE_LOG_SIZE;
				_systemLogs.Clear();
				for (int i = 0; i < allSystemLogs.Count; ++i)
				{
					NetworkSystemLog log = allSystemLogs[i];
					baseSize += log.logSize;
					if (MAX_SERIALIZING_LOG_SIZE <= baseSize)
					{
						//do not retain too long log, it's invalid in now
						if (_systemLogs.Count == 0)
						{
							LogMon.LogError(StringBuilderExtensions.Concat("NetworkSystemLogs.get_systemLogs error : Log (" , log.name, ") is too long !!!"));
							baseSize -= log.logSize;
							log.Dispose();

							// Decrementing i keeps the next log from being skipped after the
							// removal shifts the list.
							allSystemLogs.RemoveAt(i--);
							continue;
						}

						// Later logs stay buffered for the next batch so the upload order is kept.
						break;
					}
					_systemLogs.Add(log);
				}
				return _systemLogs;
			}
		}

		public int logCount
		{
			get { return allSystemLogs.Count; }
		}

		public string debugInfo
		{
			get
			{
				string ret = string.Empty;
				for (int i = 0; i < allSystemLogs.Count; ++i)
					ret += "\n" + allSystemLogs[i].ToString();
				return ret;
			}
		}

		public NetworkSystemLog AddLog(NetworkSystemLogLevel logLevel, string shortMessage, string fullMessage, params string[] logValues)
		{
			// An odd count is reported, but the loop below still adds the complete pairs and
			// ignores the trailing key.
			if (logValues.Length % 2 == 1)
				LogMon.LogError("SystemLogs.AddLog() error : logValues must be name/value pair !!!");

			NetworkSystemLog log = NetworkSystemLog.NewLog();
			log.id = currentLogId++;
			log.time = Clock.UtcNow;
			log.level = logLevel;
			log.name = shortMessage;
			log.desc = fullMessage;
			// Stopping at Length - 1 keeps an unpaired final key from reading past the array.
			for (int i = 0; i < logValues.Length - 1; i += 2)
				log.values.Add(logValues[i], logValues[i + 1] == null ? string.Empty : logValues[i + 1]);
			// Must follow the values so logSize includes them.
			log.UpdateLog();
			//disposed by NetworkManager
			allSystemLogs.Add(log);
			return log;
		}
		
		public void ClearLogs(int[] logIds = null)
		{
			// With null ids every log is disposed; otherwise only logs whose id is listed.
			for (int i = 0; i < allSystemLogs.Count; ++i)
			{
				NetworkSystemLog log = allSystemLogs[i];
				// Disposing first and then removing with i-- keeps the index on the next log.
				if (logIds == null || logIds.Contains(log.id))
				{
					log.Dispose();
					//disposed by NetworkManager
					allSystemLogs.RemoveAt(i--);
				}
			}

			if (logIds == null)
			{
				if (0 < allSystemLogs.Count)
					allSystemLogs.Clear();
			}
		}
	}
}
