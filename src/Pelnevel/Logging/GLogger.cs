/*
 * Each level method checks a bit mask of enabled types. Log then builds one GLogItem with a name
 * and group from the policy, an optional timestamp and optional stack text. It passes that same
 * item to each registered appender in order, under a lock on the appender list. A static shared
 * instance comes with a console appender and a file appender that breaks hourly.
 * FormatMessageWithStackTrace uses a regex to split exception text into stack lines with prefix
 * markers. GDefaultLogPolicy supplies names and groups, and GLogItem caches its formatted header.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Pelnevel.Utilities;

namespace Pelnevel.Logging {
	public class GLogger : IDisposable {
		public string dateTimeFormat {
			get; set;
		}

		public GLogFormat logFormat {
			get; set;
		}

		GLogType logTypes {
			get; set;
		}

		public bool stackTrace {
			get; set;
		}

		public ILogPolicy logPolicy {
			get; set;
		}

		/// <summary>
		/// True only when every bit of fmt is set, so a combined mask asks for all of its flags at
		/// once.
		/// </summary>
		public bool HasFormat(GLogFormat fmt) {
			return (logFormat & fmt) == fmt;
		}

		public bool IsEnabled(GLogType type) {
			return (logTypes & type) == type;
		}

		/// <summary>
		/// Sets or clears only the bits of type and leaves the rest alone; a combined mask changes
		/// several types together.
		/// </summary>
		public void SetEnable(GLogType type, bool value) {
			if (value) {
				logTypes |= type;
			} else {
				logTypes = logTypes & ~type;
			}
		}

		List<ILogAppender> logAppenders = new List<ILogAppender>();

		public GLogger() {
			stackTrace   = false;
			// New instances default to these three formats; the shared instance below widens its
			// format to All.
			logFormat    = GLogFormat.Classname | GLogFormat.TimeStamp | GLogFormat.Type;
			logTypes     = GLogType.All;
			logPolicy    = new GDefaultLogPolicy();
			dateTimeFormat = "dd/MM/yy hh:mm:ss.fff";

			GDisposableCleaner.instance.AddObjectToTrack(this);
		}

		/// <summary>
		/// Runs on first use of GLogger. Both this constructor and the file appender's touch
		/// GDisposableCleaner.instance, which may create the cleaner's hidden GameObject at that
		/// moment.
		/// </summary>
		static GLogger() {
			share = new GLogger();
			share.AddAppender(new GConsoleLogAppender());
			share.AddAppender(new FileAppender("log", FileAppender.BreakBehaviour.HourlyBreak));

			share.logFormat = GLogFormat.All;
			share.logTypes  = GLogType.All;
			share.stackTrace = false;
		}

		public static readonly GLogger share;

		/// <summary>
		/// Initialize runs before the appender joins the list, so it is bound to this logger before
		/// it receives any item.
		/// </summary>
		public void AddAppender(ILogAppender appender) {
			appender.Initialize(this);
			logAppenders.Add(appender);
		}

		bool disposed;
		/// <summary>
		/// Calls Shutdown on each appender and empties the list, so items logged afterwards reach
		/// no appender.
		/// </summary>
		public void Dispose() {
			if(disposed) return;

			lock(logAppenders) {
				foreach(var appender in logAppenders) {
					appender.Shutdown();
				}
				logAppenders.Clear();
			}

			disposed = true;
		}

		/// <summary>
		/// message.ToString() is called on the message, so a null message throws a
		/// NullReferenceException before any appender runs.
		/// </summary>
		void Log(GLogType type, object sender, object message, string manualCallstack) {
			GLogItem item   = new GLogItem();
			item.classname  = logPolicy.Classname(sender);
			item.group 		= logPolicy.GroupObject(sender);
			item.logType    = type;

			if (HasFormat(GLogFormat.TimeStamp)) {
				item.timestamp = DateTime.Now.ToString(dateTimeFormat);
			}
			if (stackTrace) {
				// use custom callstack, if provided
				// this is for Exception Log
				StringBuilder stackInfo = new StringBuilder();
				if (!string.IsNullOrEmpty(manualCallstack)) {
					stackInfo.AppendLine(manualCallstack);
				}

				// Skips the first two frames, which are this method and the public level method
				// that called it, so the trace begins at the caller's code.
				StackTrace strace = new StackTrace(true);
				StackFrame[] frames = strace.GetFrames();
				if (frames.Length > 2) {
					for (var i = 2; i < frames.Length; i++) {
						StackFrame frame = frames[i];
						if (frame == null) {
							continue;
						}

						System.Reflection.MethodBase method = frame.GetMethod();
						String file = frame.GetFileName();
						// Frames without file info get a '$' prefix and frames with a file get
						// '$@', the same markers that FormatMessageWithStackTrace uses.
						if (String.IsNullOrEmpty(file)) {
							stackInfo.AppendLine(string.Format("${0}:{1}",
								method.ReflectedType.Name, method.Name));
						} else {
							file = file.Replace('\\', '/');
							// remove full path, keep from where external module located until current file
							var externalIndex = file.IndexOf("Assets/");
							if (externalIndex >= 0) {
								file = file.Substring(externalIndex);
							}

							stackInfo.AppendLine(string.Format("$@{0}:{1} (at {2}:{3})",
								method.ReflectedType.Name, method.Name, file, frame.GetFileLineNumber()));
						}
					}

					// Set only when there are more than two frames; otherwise a manual callstack
					// is left out of the item as well.
					item.callstack = stackInfo.ToString();
				}
			}

			item.message = message.ToString();

			lock(logAppenders) {
				for(var i=0; i<logAppenders.Count; ++i) {
					logAppenders[i].Log(item);
				}
			}
		}

		/// <summary>
		/// Matches one stack line that ends in a file and a line number. The line may start with '
		/// at ' and may have a Class: prefix, a parameter list and a [0x..] address. The location
		/// may be written as 'in file:line' or '(at file:line)'.
		/// </summary>
		private const string _callstackPattern = "(\\s\\s(at)\\s)?((?<class>(\\w|\\d|\\.)+):)?(?<func>(\\w|\\d|\\.)+)\\s?(?<param>\\([\\w\\d&,\\.\\s\\[\\]]*\\))?\\s(?<adress>\\[0x(\\d|\\w)+\\]\\s)?\\(?(at|in)\\s(?<file>(\\w|\\d|/|\\.|\\\\|:)+):(?<line>\\d+)\\)?\\s?\\r?\\n?";
		private static readonly Regex callStackRegex =	new Regex(_callstackPattern, RegexOptions.Compiled);

		/// <summary>
		/// With no match, all the text becomes the message; null gives two empty strings. Otherwise
		/// each match is copied with a '$@' prefix, and text between matches gets a '$' prefix.
		/// Text after the last match is dropped. Unless pureStacktrace is set, text before the
		/// first match becomes the message. For example, 'Boom\n  at A:B () in x.cs:3\n' gives
		/// message 'Boom\n' and stacktrace '$@  at A:B () in x.cs:3\n'.
		/// </summary>
		public void FormatMessageWithStackTrace(string composedMessage, bool pureStacktrace, out string message, out string stacktrace) {
			message    = string.Empty;
			stacktrace = string.Empty;

			if (composedMessage == null) {
				return;
			}

			int lastIndex = 0;
			var stacktraceBuilder = new StringBuilder();

			MatchCollection callStackStream = callStackRegex.Matches(composedMessage);
			if(callStackStream.Count == 0) {
				message = composedMessage;
				return;
			}
			if(pureStacktrace == false) {
				message = composedMessage.Substring(lastIndex, callStackStream[0].Index - lastIndex);
				lastIndex = callStackStream[0].Index;
			}
			for (int i = 0; i < callStackStream.Count; i++) {
				if(callStackStream[i].Index > lastIndex) {
					stacktraceBuilder.AppendFormat("${0}", composedMessage.Substring(lastIndex, callStackStream[i].Index-lastIndex));
				}

				stacktraceBuilder.AppendFormat("$@{0}", composedMessage.Substring(callStackStream[i].Index, callStackStream[i].Length));

				lastIndex = callStackStream[i].Index + callStackStream[i].Length;
			}

			stacktrace = stacktraceBuilder.ToString();
		}
		
		public void Debug(object sender, object message) {
			if (IsEnabled(GLogType.Debug)) {
				Log(GLogType.Debug, sender, message, null);
			}
		}

		public void Info(object sender, object message) {
			if (IsEnabled(GLogType.Info)) {
				Log(GLogType.Info, sender, message, null);
			}
		}

		public void Warn(object sender, object message) {
			if (IsEnabled(GLogType.Warn)) {
				Log(GLogType.Warn, sender, message, null);
			}
		}

		public void Error(object sender, object message) {
			if (IsEnabled(GLogType.Error)) {
				Log(GLogType.Error, sender, message, null);
			}
		}

		public void Fatal(object sender, object message) {
			if (IsEnabled(GLogType.Fatal)) {
				Log(GLogType.Fatal, sender, message, null);
			}
		}

		/// <summary>
		/// string.Format runs only when the type is enabled, so a disabled level costs no
		/// formatting; the other Format methods follow the same pattern.
		/// </summary>
		public void DebugFormat(object sender, string format, params object[] args) {
			if (IsEnabled(GLogType.Debug)) {
				Log(GLogType.Debug, sender, string.Format(format, args), null);
			}
		}

		public void InfoFormat(object sender, string format, params object[] args) {
			if (IsEnabled(GLogType.Info)) {
				Log(GLogType.Info, sender, string.Format(format, args), null);
			}
		}

		public void WarnFormat(object sender, string format, params object[] args) {
			if (IsEnabled(GLogType.Warn)) {
				Log(GLogType.Warn, sender, string.Format(format, args), null);
			}
		}

		public void ErrorFormat(object sender, string format, params object[] args) {
			if (IsEnabled(GLogType.Error)) {
				Log(GLogType.Error, sender, string.Format(format, args), null);
			}
		}

		public void FatalFormat(object sender, string format, params object[] args) {
			if (IsEnabled(GLogType.Fatal)) {
				Log(GLogType.Fatal, sender, string.Format(format, args), null);
			}
		}

		/// <summary>
		/// The exception's type and text follow the caller's message. The parsed trace goes in as
		/// manualCallstack, which shows up only when stackTrace is on. An exception that was never
		/// thrown has a null StackTrace, which produces an empty trace.
		/// </summary>
		public void Exception(object sender, Exception ex, object message) {
			if (IsEnabled(GLogType.Except)) {
				string savedMessage, savedStacktrace;
				FormatMessageWithStackTrace(ex.StackTrace, true, out savedMessage, out savedStacktrace);

				Log(GLogType.Except, sender, string.Format("{0}\n{1}: {2}", message, ex.GetType().ToString(), ex.Message), savedStacktrace);
			}
		}

		public void Exception(object sender, Exception ex) {
			if (IsEnabled(GLogType.Except)) {
				string savedMessage, savedStacktrace;
				FormatMessageWithStackTrace(ex.StackTrace, true, out savedMessage, out savedStacktrace);

				Log(GLogType.Except, sender, string.Format("{0}: {1}", ex.GetType().ToString(), ex.Message), savedStacktrace);
			}
		}
	}

	public class GDefaultLogPolicy : ILogPolicy  {
		/// <summary>
		/// The order of the checks matters. A string is used as it is. A GameObject that Unity
		/// still counts as alive gives its name. Anything else, including a destroyed GameObject,
		/// gives its type name.
		/// </summary>
		public string Classname(object sender) {
			if (sender == null) {
				return "unidentified";
			} else if (sender is string) {
				return sender.ToString();
			} else if (sender is UnityEngine.GameObject && ((UnityEngine.GameObject)sender) ) {
				return ((UnityEngine.GameObject)sender).name;
			} else {
				return sender.GetType().Name;
			}
		}

		/// <summary>
		/// A MonoBehaviour maps to its GameObject, a GameObject maps to itself, and anything else
		/// maps to null.
		/// </summary>
		public object GroupObject(object sender) {			
			if (sender is UnityEngine.MonoBehaviour) {
				return (sender as UnityEngine.MonoBehaviour ).gameObject;
			}
			else if (sender is UnityEngine.GameObject) {
				return sender;
			}
			return null;
		}
	}

	/// <summary>
	/// meta and metaWithPadding are built on first read and then cached, so fields changed after
	/// that read do not show up in them.
	/// </summary>
	public class GLogItem {
		public const int MAX_CLASSNAME_LENGTH	= 16;
		public const int MAX_DATETIME_LENGTH	= 21;
		public const int MAX_LOGTYPE_LENGTH		= 6;
		public GLogType logType					= GLogType.Debug;
		public string _classname;
		public string shortclassname;
		public object group;
		public string timestamp;
		public string message;
		public string callstack;

		string _meta;
		string _metaWithPadding;

		public string classname { 
			get {
				return _classname;
			}
			// A name longer than 16 characters is cut to its first 15 plus an ellipsis, so a
			// 20-character name keeps 15 of them.
			set {
				_classname = value;
				if (_classname.Length > MAX_CLASSNAME_LENGTH) {
					shortclassname = _classname.Substring(0, MAX_CLASSNAME_LENGTH - 1 ) + "…";
				} else {
					shortclassname = _classname;
				}
			}
		}

		public string meta {
			get {
				if (_meta == null) {
					StringBuilder meta = new StringBuilder();
					if (!string.IsNullOrEmpty(classname)) {
						meta.Append('[').Append(shortclassname).Append("] ");
					}
					if (!string.IsNullOrEmpty(timestamp)) {
						meta.Append(timestamp).Append(' ');
					}
					meta.Append(logType).Append(' ');
					_meta = meta.ToString();
				}
				return _meta;
			}
		}

		public string metaWithPadding {
			get {
				if (_metaWithPadding == null) {
					StringBuilder stringBuffer = new StringBuilder();
					if (!string.IsNullOrEmpty(classname)) {
						// Fixed widths keep the columns aligned: the bracketed name is padded to
						// 19, the timestamp to 22 and the type to 7. For example, [Foo] gets 14
						// trailing spaces. The default timestamp format is exactly 21 characters
						// long.
						stringBuffer.Append(("[" + shortclassname + "]").PadRight(MAX_CLASSNAME_LENGTH+3));
					}
					if (!string.IsNullOrEmpty(timestamp)) {
						stringBuffer.Append(timestamp.PadRight(MAX_DATETIME_LENGTH+1));
					}					
					stringBuffer.Append(logType.ToString().PadRight(MAX_LOGTYPE_LENGTH+1));

					_metaWithPadding = stringBuffer.ToString();
				}
				return _metaWithPadding;
			}
		}
	}
}
