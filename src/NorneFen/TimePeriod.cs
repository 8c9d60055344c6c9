using System;
using UnityEngine;


namespace NorneFen
{
	/// <summary>
	/// A time window that comes round again and again. A subclass gives, for any time, the start
	/// and end of the window running then, or of the next one when none is running.
	/// </summary>
	public abstract class TimePeriod : DataContainer
	{
		/// <summary>
		/// Whether the window repeats once it has run; a window that does not has no next start.
		/// </summary>
		public abstract bool isLoop { get; }

		/// <summary>
		/// Inactive or disabled periods are skipped by TimePeriods.
		/// </summary>
		public bool isActive => isActiveAndEnabled;

		[DataObservable]
		public DateTime startTimeUtc => GetStartTimeUtc(Clock.UtcNow);

		[DataObservable]
		public DateTime endTimeUtc => GetEndTimeUtc(Clock.UtcNow);

		[DataObservable]
		public DateTime startTimeLocal => GetStartTimeLocal(Clock.Now);

		/// <summary>
		/// Start of the next window after the running one, or of the coming one; MaxValue when
		/// there is none.
		/// </summary>
		[DataObservable]
		public DateTime nextTimeLocal
		{
			get
			{
				var nextTimeUtc= GetNextStartTimeUtc(Clock.UtcNow);
				return nextTimeUtc== DateTime.MaxValue? DateTime.MaxValue: nextTimeUtc.ToLocalTime();
			}
		}

		[DataObservable]
		public bool isInPeriod => IsInPeriod(Clock.UtcNow);

		/// <summary>
		/// Time left until the running window ends, or until the coming one ends.
		/// </summary>
		[DataObservable]
		public TimeSpan leftEndTime
		{
			get
			{
				var now= Clock.UtcNow;
				return GetEndTimeUtc(now)- now;
			}
		}

		//MARK:- funcs
		public abstract DateTime GetStartTimeLocal(DateTime timeLocal);

		public abstract DateTime GetEndTimeLocal(DateTime timeLocal);

		public abstract DateTime GetStartTimeUtc(DateTime timeUtc);

		public abstract DateTime GetEndTimeUtc(DateTime timeUtc);

		/// <summary>
		/// Whether timeUtc falls in the current window: the one running now, else the coming one.
		/// </summary>
		public bool IsInPeriod(DateTime timeUtc)
		{
			var nowUtc= Clock.UtcNow;
			return GetStartTimeUtc(nowUtc)<= timeUtc && timeUtc< GetEndTimeUtc(nowUtc);
		}

		/// <summary>
		/// While a window runs, the start of the one after it (MaxValue if the period does not
		/// loop); otherwise the start of the coming window.
		/// </summary>
		public DateTime GetNextStartTimeUtc(DateTime timeUtc)
		{
			if( ! IsInPeriod(timeUtc))
				return GetStartTimeUtc(timeUtc);

			if( ! isLoop)
				return DateTime.MaxValue;

			return GetStartTimeUtc(GetEndTimeUtc(timeUtc));
		}
	}
}
