/*
 * Writes log items as lines to a text file in a log folder under Unity's persistent data path, and
 * can start a new file each hour, day or week. The constructor only works out the path. Log opens
 * the stream lazily through Reset, which closes any open writer, rebuilds the dated path and calls
 * the OnFileOpen hook to create or append. Log, Reset and Shutdown share one lock around the
 * writer. Subclasses change the output through OnFileOpen, OnFileClose, GetFileExtension and
 * OnLogString.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Pelnevel.Utilities;

namespace Pelnevel.Logging {
	public class FileAppender : BaseLogAppender, IDisposable {
		public enum BreakBehaviour {
			Overwrite = 0,
			AlwaysAppend = 1,
			HourlyBreak = 2,
			DailyBreak = 3,
			WeeklyBreak = 4,
		}

		protected StreamWriter sw;
		DateTime lastTimeLog;
		bool disposed;

		static private GregorianCalendar gcal = new GregorianCalendar();
		/// <summary>
		/// Computed once per process; the constructor creates the folder if it is missing.
		/// </summary>
		static private readonly string basePath = Application.persistentDataPath + "/log/";

		public FileAppender(string fileName) : this(fileName, BreakBehaviour.Overwrite) {
		}

		private readonly object thisLock = new object();

		public FileAppender(string fileName, BreakBehaviour timelyBreak) {
			if (!Directory.Exists(basePath)){
				Directory.CreateDirectory(basePath);
			}

			this.fileName    = fileName;
			breakBehaviour   = timelyBreak;
			fileFullPath     = BuildFileFullPath();

			// Tracking by the cleaner makes Dispose, and so Shutdown, run when the application
			// quits.
			GDisposableCleaner.instance.AddObjectToTrack(this);
		}

		public BreakBehaviour breakBehaviour {
			get; set;
		}

		public string fileName {
			get; private set;
		}

		public string fileFullPath {
			get; private set;
		}

		int _limitSize;

		public int limitSize {
			get {
				return _limitSize;
			}
			set {
				// Only 0 or values above 102400 are stored; anything else, such as 50000 or a
				// negative number, is ignored and the old value is kept.
				if (value > 100 * 1024 || value == 0) {
					_limitSize = value;
				}
			}
		}

		/// <summary>
		/// Overwrite and AlwaysAppend get no suffix. HourlyBreak adds _yyMMdd_HH, so a file named
		/// log opened in hour 14 ends in _14.log. DailyBreak adds _yyMMdd and WeeklyBreak adds _yy_
		/// plus the week number.
		/// </summary>
		private string BuildFileFullPath() {
			string breakType = string.Empty;

			switch(breakBehaviour) {
				case BreakBehaviour.HourlyBreak:
					breakType = DateTime.Now.ToString("_yyMMdd_HH");
					break;
				case BreakBehaviour.DailyBreak:
					breakType = DateTime.Now.ToString("_yyMMdd");
					break;
				case BreakBehaviour.WeeklyBreak:
					DateTime dt = DateTime.Now;
					// The week number counts weeks that start on Sunday, with week 1 holding
					// January 1, so it starts again each year together with the _yy_ prefix.
					breakType = dt.ToString("_yy_") + gcal.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
					break;
			}

			return basePath + fileName + breakType + GetFileExtension();
		}

		public void Reset() {
			lock (thisLock) {
				if (sw != null) {
					sw.Close();
					sw.Dispose();
					sw = null;
				}

				fileFullPath = BuildFileFullPath();

				// Overwrite always truncates. The other modes append when a file with the same
				// dated name already exists, for example after a restart within the same hour.
				if (File.Exists(fileFullPath)==false || breakBehaviour == BreakBehaviour.Overwrite) {
					OnFileOpen(fileFullPath, false);
				}else{
					OnFileOpen(fileFullPath, true);
				}
			}
		}

		public override void Shutdown() {
			lock (thisLock) {
				if (sw != null) {
					OnFileClose();
					sw.Close();
					sw.Dispose();
					sw = null;
				}
			}
		}


		public override void Log(GLogItem item) {
			lock (thisLock) {
				DateTime now = DateTime.Now;

				// A break that is due re-opens the file. lastTimeLog starts at DateTime.MinValue,
				// so the first item usually finds a break due, but not in the Overwrite and
				// AlwaysAppend modes or early in January: a file not yet open is opened below.
				switch(breakBehaviour) {
					case BreakBehaviour.HourlyBreak:
						if (now.Hour != lastTimeLog.Hour || now.DayOfYear != lastTimeLog.DayOfYear) {
							Reset();
						}
						break;
					case BreakBehaviour.DailyBreak:
						if (now.DayOfYear != lastTimeLog.DayOfYear) {
							Reset();
						}
						break;
					case BreakBehaviour.WeeklyBreak:
						if (gcal.GetWeekOfYear(now, CalendarWeekRule.FirstDay, DayOfWeek.Sunday) !=
							gcal.GetWeekOfYear(lastTimeLog, CalendarWeekRule.FirstDay, DayOfWeek.Sunday)) {
							Reset();
						}
						break;
				}
				if (sw == null) {
					Reset();
				}

				// Flushing after every line keeps the file complete even if the process ends
				// without Shutdown.
				sw.WriteLine(OnLogString(item));
				sw.Flush();
				// Set after writing, so the next call compares its time against this item's time.
				lastTimeLog = now;
			}
		}

		/// <summary>
		/// Must assign sw, because Log writes to it straight after Reset. Appending first adds a
		/// blank line to separate sessions, and every opening writes a header line with the open
		/// time.
		/// </summary>
		protected virtual void OnFileOpen(string filePath, bool append) {
			if (append == false){
				sw = File.CreateText(filePath);
			} else {
				sw = File.AppendText(filePath);
				sw.WriteLine();
			}

			sw.WriteLine("[ {0} ] ----------------------------------------", DateTime.Now.ToString("dd/MM/yy hh:mm"));
		}

		protected virtual void OnFileClose() {
		}

		protected virtual string GetFileExtension() {
			return ".log";
		}

		protected virtual string OnLogString(GLogItem item) {
			return item.metaWithPadding + item.message;
		}

		/// <summary>
		/// A second call does nothing. GDisposableCleaner calls this when the application quits.
		/// </summary>
		public void Dispose() {
			if (disposed) return;

			Shutdown();
			disposed = true;
		}
	}
}
