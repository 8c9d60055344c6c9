/*
 * Keeps the most recent log messages in a fixed pool of reusable entries and draws them in the
 * admin panel with per-type filters. OnPostAwake fills the pool with maxLogCount blank entries and
 * registers the component with LogManager. Each incoming message then recycles the oldest entry
 * and moves it to the end, so the list stays ordered oldest to newest and never grows. Update
 * recomputes _loggerEnabled every frame, so freezing from the header or disabling the component
 * clears it. Blank entries, and entries whose type is deselected, are skipped when drawing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen
{
	public class Logger_Admin : ManagerBase<Logger_Admin>, ILogger
	{
		/// <summary>
		/// One pooled entry; an empty condition marks it as unused or cleared, and isOpened
		/// controls whether its stack trace is drawn.
		/// </summary>
		public sealed class Log
		{
			public LogType logType;
			public string condition;
			public string stackTrace;
			public bool isOpened;
			public Color color;
		}

		protected bool mIsFrozen = false;

		/// <summary>
		/// Pool size, read once in OnPostAwake; changing it later does not resize the allocated
		/// entries.
		/// </summary>
		public int maxLogCount = 300;
		public Color logColor = Color.white;
		public Color warningColor = Color.green;
		public Color asserColor = Color.blue;
		public Color errorColor = Color.red;
		public Color exceptionColor = Color.red;

		/// <summary>
		/// Types currently shown; starts with every LogType value, and the header buttons toggle
		/// membership.
		/// </summary>
		protected HashSet<LogType> mSelectedLogType = new HashSet<LogType>();
		protected List<Log> mLogList = new List<Log>();

		#region Admin
		override public bool hasAdminContent { get { return true; } }
		#endregion

		#region ILogger
		public bool _loggerEnabled { get; set; }

		/// <summary>
		/// Requires a non-empty pool: with maxLogCount of 0, or before OnPostAwake, index 0 does
		/// not exist. Example with 300 entries: the entry at index 0 is overwritten and re-added at
		/// index 299.
		/// </summary>
		void ILogger._Log(LogType logType, string condition, string stackTrace)
		{
			var log = mLogList[0];
			mLogList.RemoveAt(0);

			log.logType = logType;
			log.condition = condition;
			log.stackTrace = stackTrace;
			log.isOpened = false;
			log.color = GetColor(logType);

			mLogList.Add(log);
		}
		#endregion

		#region SingleTon
		override protected void Awake()
		{
			base.Awake();

			_loggerEnabled = isActiveAndEnabled && (mIsFrozen == false);
		}

		override public void OnPostAwake()
		{
			base.OnPostAwake();

			for (int i = 0; i < maxLogCount; i++)
			{
				mLogList.Add(new Log());
			}

			var enums = System.Enum.GetValues(typeof(LogType));
			for (int i = 0; i < enums.Length; i++)
			{
				mSelectedLogType.Add((LogType)enums.GetValue(i));
			}

			LogManager.AddLogger(this);

			_loggerEnabled = isActiveAndEnabled && (mIsFrozen == false);
		}

		#region UGUI Event Function
		virtual protected void OnDestroy()
		{
			LogManager.RemoveLogger(this);
		}

		virtual protected void Update()
		{
			_loggerEnabled = isActiveAndEnabled && (mIsFrozen == false);
		}
		#endregion
		#endregion

		#region Methods
		/// <summary>
		/// Blanks the text instead of removing entries, so the pool keeps its size and the drawing
		/// loop simply skips them.
		/// </summary>
		public void ClearLogs()
		{
			for (int i = 0; i < mLogList.Count; i++)
				mLogList[i].condition = string.Empty;
		}

		public Color GetColor(LogType type)
		{
			switch (type)
			{
				case LogType.Log:
					return logColor;
				case LogType.Warning:
					return warningColor;
				case LogType.Assert:
					return asserColor;
				case LogType.Error:
					return errorColor;
				default:
					// Exception and any other value use exceptionColor.
					return exceptionColor;
			}
		}
		#endregion

		#region Admin Methods
		override public void OnDrawAdminHeader()
		{
			base.OnDrawAdminHeader();

			UnityGUI.BeginHorizontal();
			DrawHeaderLogType(LogType.Log);
			DrawHeaderLogType(LogType.Warning);
			DrawHeaderLogType(LogType.Assert);
			DrawHeaderLogType(LogType.Error);
			DrawHeaderLogType(LogType.Exception);
			UnityGUI.EndHorizontal();

			UnityGUI.BeginHorizontal();
			if (UnityGUI.Button("Clear"))
				ClearLogs();

			// The two branches are exclusive, so only one of Freeze or UnFreeze is drawn per
			// frame.
			if (mIsFrozen == true &&
				 UnityGUI.Button("UnFreeze"))
			{
				mIsFrozen = false;
			}
			else if (mIsFrozen == false &&
					 UnityGUI.Button("Freeze"))
			{
				mIsFrozen = true;
			}

			UnityGUI.EndHorizontal();
		}

		private void DrawHeaderLogType(LogType type)
		{
			var isAdded = mSelectedLogType.Contains(type);
			UnityGUI.BeginColor(GetColor(type));

			// An uppercase label means the type is shown and a lowercase label means it is hidden;
			// clicking either flips the state.
			if (isAdded &&
				 UnityGUI.Button(type.ToString().ToUpper()))
			{
				mSelectedLogType.Remove(type);
			}
			else if (isAdded == false &&
					 UnityGUI.Button(type.ToString().ToLower()))
			{
				mSelectedLogType.Add(type);
			}

			UnityGUI.EndColor();
		}

		override public void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			for (int i = 0; i < mLogList.Count; i++)
			{
				var log = mLogList[i];
				if (string.IsNullOrEmpty(log.condition))
					continue;

				if (mSelectedLogType.Contains(log.logType) == false)
					continue;

				UnityGUI.BeginColor(log.color);
				UnityGUI.BeginHorizontal();
				UnityGUI.Label(log.condition, string.Empty);

				if (log.isOpened &&
					 UnityGUI.Button("Close"))
				{
					log.isOpened = false;
				}
				else if (log.isOpened == false &&
						 UnityGUI.Button("Open"))
				{
					log.isOpened = true;
				}

				UnityGUI.EndHorizontal();

				if (log.isOpened)
					UnityGUI.Label(log.stackTrace, string.Empty);

				UnityGUI.EndColor();
			}
		}
		#endregion
	}
}
