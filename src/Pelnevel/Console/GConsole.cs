using System;
using System.Collections.Generic;
using Pelnevel.Logging;
using UnityEngine;

namespace Pelnevel.Console
{
	/// <summary>
	/// The console's log store, fed by GConsoleLogAppender and read by GConsoleView. Every entry is
	/// kept in arrival order for the list view, and sorted for the group view into channels, one
	/// per class name, where the entries of a sender with a game object gather in a group for that
	/// object and the others sit in the channel itself.
	/// </summary>
	public static class GConsole
	{
		#region Entries
		/// <summary>
		/// What every row shows: its number, time, text and colour, and whether its details are
		/// open.
		/// </summary>
		public class BaseEntry
		{
			public int id;
			public DateTime timeStamp;
			public string message = string.Empty;
			public Color color = Color.white;
			public bool viewDetail;
		}

		/// <summary>One log line, with the call stack the logger took, if any.</summary>
		public class LogEntry : BaseEntry
		{
			/// <summary>Frames joined by '$'; a frame that starts with '@' has a source link.</summary>
			public string callStack;
		}

		/// <summary>
		/// A channel or a group: its key (the class name of a channel, the game object of a
		/// group), the groups and entries under it, and, as its own row, the number, time, text
		/// and colour of its latest entry.
		/// </summary>
		public class GroupEntry : BaseEntry
		{
			public object key;
			public Dictionary<object, GroupEntry> childGroups = new Dictionary<object, GroupEntry>();
			public List<LogEntry> childLogs = new List<LogEntry>();
			/// <summary>The entries under it, in its groups too.</summary>
			public int childMessageCount;

			public GroupEntry(object key)
			{
				this.key = key;
			}
		}
		#endregion

		/// <summary>Every entry, oldest first.</summary>
		public static readonly List<LogEntry> entries = new List<LogEntry>();

		/// <summary>The channels, by class name; the root itself stands for no sender.</summary>
		public static readonly GroupEntry classes = new GroupEntry(new GNullClass());

		private static int mLastId;

		public static void Log(GLogItem item, Color color)
		{
			LogEntry log = new LogEntry();
			log.id = ++mLastId;
			log.timeStamp = DateTime.Now;
			log.message = item.message ?? string.Empty;
			log.callStack = item.callstack;
			log.color = color;
			entries.Add(log);

			GroupEntry channel = GetChildGroup(classes, item.classname);
			Take(channel, log);
			if (item.group != null)
			{
				GroupEntry group = GetChildGroup(channel, item.group);
				Take(group, log);
				group.childLogs.Add(log);
			}
			else
			{
				channel.childLogs.Add(log);
			}
		}

		/// <summary>The group under the parent for the key, made when first asked for.</summary>
		private static GroupEntry GetChildGroup(GroupEntry parent, object key)
		{
			GroupEntry group;
			if (!parent.childGroups.TryGetValue(key, out group))
			{
				group = new GroupEntry(key);
				parent.childGroups.Add(key, group);
			}
			return group;
		}

		/// <summary>Counts the entry under the group and shows it as the group's latest.</summary>
		private static void Take(GroupEntry group, LogEntry log)
		{
			group.childMessageCount++;
			group.id = log.id;
			group.timeStamp = log.timeStamp;
			group.message = log.message;
			group.color = log.color;
		}

		/// <summary>Removes every entry and channel; the numbering goes on.</summary>
		public static void ClearAll()
		{
			entries.Clear();
			classes.childGroups.Clear();
		}
	}
}
