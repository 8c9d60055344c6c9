/*
 * Singleton holding the loading screen's two observable strings: the current message and the
 * combined log. AddLoadingLog records an entry, can make it the current message, trims the list to
 * the newest maxLoadginLog entries and rebuilds loadingLog from scratch. Outside debug mode only
 * error entries reach loadingLog. Both setters pass their property name and backing field to
 * CheckUpdateData.
 */
namespace NorneFen
{
    using System.Collections.Generic;
	using System.Text;

	using UnityEngine;
	using UnityEngine.Events;

	public class DataProxy : ManagerBase<DataProxy>
	{
		public struct Log
		{
			public bool isMessage;
			public bool isError;
			public string log;

			public Log(bool isMessage, bool isError, string log)
			{
				this.isMessage = isMessage;
				this.isError = isError;
				this.log = log;
			}
		}

		// max loading log count
		public int maxLoadginLog = 100;
		
		// loading log
		private List<Log> mLoadingLogList = new List<Log>();
		private StringBuilder mLoadingLogSB = new StringBuilder();

		// loading message to display
		private string mLoadingMessage = "Loading...";
		
		// big log
		private string mLoadingLog = string.Empty;

		//--------------------------------------------------------------
		
		[DataObservable]
		public string loadingMessage
		{
			get { return this.mLoadingMessage; }
			set { this.CheckUpdateData("loadingMessage", ref this.mLoadingMessage, value); }
		}
		
		[DataObservable]
		public string loadingLog
		{
			get { return this.mLoadingLog; }
			private set { this.CheckUpdateData("loadingLog", ref this.mLoadingLog, value); }
		}

		//--------------------------------------------------------------
		
		// AddLoadingLog
		public void AddLoadingLog(string log, bool isMessage = true, bool isError = false)
		{
			// Only message entries replace the current message; the log list grows either way.
			if (isMessage)
				this.loadingMessage = log;
			
			// add log
			this.mLoadingLogList.Add(new Log(isMessage, isError, log));
			
			// remove old logs
			while (this.mLoadingLogList.Count > this.maxLoadginLog)
				this.mLoadingLogList.RemoveAt(0);
			
			// build log
			this.mLoadingLogSB.Length = 0;
			// The whole text is rebuilt on every call; with three entries of which one is an error
			// and debug off, loadingLog holds only that error's text.
			for (int i = 0; i < this.mLoadingLogList.Count; i++)
			{
				if (!this.debug && !this.mLoadingLogList[i].isError)
					continue;
					
	            // Newlines go only between included entries, so there is no leading or trailing
	            // separator.
	            if (this.mLoadingLogSB.Length > 0)
	                this.mLoadingLogSB.Append("\n");
				
				// Each stored string is used as a localization key when the log is built.
				this.mLoadingLogSB.Append(LocalizationManager.instance.Get(this.mLoadingLogList[i].log));
			}

			// update
			this.loadingLog = this.mLoadingLogSB.ToString();
		}
		
		// ClearLoadingLog
		public void ClearLoadingLog()
		{
			// Empties the log and publishes an empty loadingLog; loadingMessage keeps its last
			// value.
			this.mLoadingLogSB.Length = 0;
			this.mLoadingLogList.Clear();
			this.loadingLog = string.Empty;
		}
	}
}
