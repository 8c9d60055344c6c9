/*
 * Computes a weekly repeating window that starts on a set weekday, hour and minute and lasts
 * durationHours plus durationMinutes. The window is worked out in local time or in UTC according
 * to isLocalTime. When asked in the other zone, the input is converted first and the result
 * converted back. Start times are the start of the running window or else the next one, and end
 * times add the duration to that start.
 */
using System;
using UnityEngine;


namespace NorneFen
{
	public class TimePeriod_DayOfWeek : TimePeriod
	{
		public bool isLocalTime;
		public DayOfWeek startDayOfWeek= DayOfWeek.Sunday;
		public int startHour;
		public int startMinute;
		public int durationMinutes;
		public int durationHours= 24;
		[SerializeField]bool _isLoop;

		[DataObservable]
		public TimeSpan duration=> new TimeSpan(durationHours, durationMinutes,0);

		public override bool isLoop=>_isLoop;

		//MARK:- funcs
		public static DateTime GetLastTime( DateTime dateTime, DayOfWeek dayOfWeek, int hours, int minutes)
		{
			// Moves to the target weekday within the same Sunday-first week, then adds the time;
			// e.g. Wednesday 10:00 asking for Friday 09:00 gives that Friday, which is later, so
			// the previous Friday is returned instead.
			DateTime tempStartTime= dateTime.Date
				.AddDays( (int)dayOfWeek -(int)dateTime.DayOfWeek)
				.AddHours(hours).AddMinutes(minutes);

			if( dateTime < tempStartTime)
				return tempStartTime.AddDays(-7);

			return tempStartTime;
		}

		public override DateTime GetStartTimeLocal(DateTime timeLocal)
		{
			// Each start method delegates only when the flag points to the other zone, so the pair
			// never recurse back and forth.
			if( !isLocalTime)
				return GetStartTimeUtc(timeLocal.ToUniversalTime()).ToLocalTime();

			DateTime tempStartTime= GetLastTime(timeLocal, startDayOfWeek, startHour, startMinute);

			// A window that has already ended is replaced by next week's start; e.g. a Monday
			// 09:00 start lasting 24 hours, asked on Wednesday, gives next Monday 09:00.
			if( tempStartTime + duration <= timeLocal)
				return tempStartTime.AddDays(7);

			return tempStartTime;
		}

		public override DateTime GetEndTimeLocal(DateTime timeLocal)
		{
			return GetStartTimeLocal(timeLocal).AddHours(durationHours).AddMinutes(durationMinutes);
		}

		public override DateTime GetStartTimeUtc(DateTime timeUtc)
		{
			if( isLocalTime)
				return GetStartTimeLocal(timeUtc.ToLocalTime()).ToUniversalTime();

			DateTime tempStartTimeUtc= GetLastTime(timeUtc, startDayOfWeek, startHour, startMinute);

			if( tempStartTimeUtc + duration <= timeUtc)
				return tempStartTimeUtc.AddDays(7);

			return tempStartTimeUtc;
		}

		public override DateTime GetEndTimeUtc(DateTime timeUtc)
		{
			return GetStartTimeUtc(timeUtc).AddHours(durationHours).AddMinutes(durationMinutes);
		}

		public static DateTime GetNextTime( DateTime dateTime, DayOfWeek dayOfWeek, int hours, int minutes)
		{
			DateTime tempStartTime= dateTime.Date
				.AddDays( (int)dayOfWeek -(int)dateTime.DayOfWeek)
				.AddHours(hours).AddMinutes(minutes);

			// Unlike GetLastTime, a time exactly equal to the occurrence moves on a week, so the
			// result is always strictly after dateTime.
			if( dateTime >= tempStartTime)
				return tempStartTime.AddDays(7);

			return tempStartTime;
		}
	}

}
