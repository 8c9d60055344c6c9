using System;
using NorneFen.Network;

namespace NorneFen
{
	/// <summary>
	/// The game's clock: the server's UTC time as of the last sync, advanced by the tick count
	/// (the real time since start-up) since then (or, with useDateTime, the system's UTC time plus the offset found at the
	/// sync). It never runs backwards between two syncs.
	/// </summary>
	public static class Clock
	{
		private static DateTime mSyncClockUtcTime;
		private static long mSyncTick;
		private static TimeSpan mSystemToClock = TimeSpan.Zero;
		private static DateTime mMaxUtc = DateTime.MinValue;
		private static long mTickCountOffset = 0;

		/// <summary>
		/// When set, the clock follows the system's date and time (plus the sync offset) instead
		/// of the tick count.
		/// </summary>
		public static bool useDateTime = false;

		static Clock()
		{
			// Until the first sync the clock is the system's.
			Init(DateTime.UtcNow);
		}

		#region Properties
		/// <summary>
		/// Milliseconds of the real time since start-up, moved by the offset SetTickCountOffset gives.
		/// </summary>
		public static long TickCount
		{
			get { return (long)(UnityEngine.Time.realtimeSinceStartup * 1000.0) + mTickCountOffset; }
		}

		/// <summary>
		/// The UTC time of the last sync.
		/// </summary>
		public static DateTime syncClockUtcTime
		{
			get { return mSyncClockUtcTime; }
		}

		/// <summary>
		/// TickCount at the last sync.
		/// </summary>
		public static long syncTick
		{
			get { return mSyncTick; }
		}

		/// <summary>
		/// How far the clock was ahead of the system's UTC time at the last sync.
		/// </summary>
		public static TimeSpan systemToClock
		{
			get { return mSystemToClock; }
		}

		/// <summary>
		/// The latest time the clock has shown since the last sync.
		/// </summary>
		public static DateTime maxUtc
		{
			get { return mMaxUtc; }
		}

		public static DateTime UtcNow
		{
			get
			{
				DateTime utcNow;
				if (useDateTime)
					utcNow = DateTime.UtcNow + mSystemToClock;
				else
					utcNow = mSyncClockUtcTime.AddMilliseconds(TickCount - mSyncTick);

				// A tick count or system time that goes back shows the latest time again instead.
				if (utcNow < mMaxUtc)
					return mMaxUtc;

				mMaxUtc = utcNow;
				return utcNow;
			}
		}

		public static DateTime Now
		{
			get { return UtcNow.ToLocalTime(); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Syncs the clock to the given UTC time (the server's).
		/// </summary>
		public static void Init(DateTime utcTime)
		{
			mSyncClockUtcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
			mSyncTick = TickCount;
			mSystemToClock = mSyncClockUtcTime - DateTime.UtcNow;
			mMaxUtc = mSyncClockUtcTime;
		}

		/// <summary>
		/// Moves the tick count, as a changed system tick would; the clock follows it unless
		/// useDateTime is set.
		/// </summary>
		public static void SetTickCountOffset(long offset)
		{
			mTickCountOffset = offset;
		}

		/// <summary>
		/// Reports the clock against the system's time to the server as an information system log,
		/// while connected.
		/// </summary>
		public static void SendClockInfo()
		{
			var networkManager = ManagerBase<NetworkManager>.instance;
			if (!networkManager || !networkManager.isConnected)
				return;

			SystemLogRequest.Send2(Guid.Empty, NetworkSystemLogLevel.Information, "ClockInfo", string.Empty,
				"UtcNow", UtcNow.ToString("o"),
				"SystemUtcNow", DateTime.UtcNow.ToString("o"),
				"SyncClockUtc", mSyncClockUtcTime.ToString("o"),
				"SystemToClock", mSystemToClock.ToString(),
				"MaxUtc", mMaxUtc.ToString("o"),
				"TickCount", TickCount.ToString(),
				"SyncTick", mSyncTick.ToString(),
				"UseDateTime", useDateTime.ToString());
		}
		#endregion
	}
}
