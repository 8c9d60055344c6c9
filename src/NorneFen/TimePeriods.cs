/*
 * Gathers TimePeriod components into a list and picks one "nearest" period against Clock.UtcNow.
 * The start, end, in-period and countdown properties all read the period chosen by
 * GetNearestTimePeriod. Each property evaluates that choice again on every read. When no period
 * qualifies, they fall back to sentinels: MaxValue start, MinValue end, false, TimeSpan.MaxValue
 * and TimeSpan.Zero. The editor buttons fill the list from this object or from its children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace NorneFen
{
	public class TimePeriods : DataContainer
	{
		[AdvancedList("timePeriodList", true)] public bool _timePeriodList;
		[EditorButton("SetupFromThis", "", "", false, 0f, true, true)] public bool setupFromThis;
		[EditorButton("SetupFromChildren", "", "", false, 0f, true, true)] public bool setupFromChildren;
		[HideInInspector] public List<TimePeriod> timePeriodList= new List<TimePeriod>();

		[DataObservable]
		public TimePeriod nearestTimePeriod=> GetNearestTimePeriod(Clock.UtcNow);

		[DataObservable]
		public DateTime startTimeUtc
		{
			get
			{
				TimePeriod timePeriod= nearestTimePeriod;

				// With no period, MaxValue means "no start"; startTimeLocal keeps it unconverted
				// and leftStartTime reports TimeSpan.MaxValue.
				return timePeriod? timePeriod.startTimeUtc: DateTime.MaxValue;
			}
		}

		[DataObservable]
		public DateTime startTimeLocal=> startTimeUtc== DateTime.MaxValue? DateTime.MaxValue: startTimeUtc.ToLocalTime();

		[DataObservable]
		public DateTime endTimeUtc
		{
			get
			{
				TimePeriod timePeriod= nearestTimePeriod;

				// MinValue means "no end"; endTimeLocal keeps it, and leftEndTime turns it into
				// TimeSpan.Zero.
				return timePeriod? timePeriod.endTimeUtc: DateTime.MinValue;
			}
		}

		[DataObservable]
		public DateTime endTimeLocal=> endTimeUtc== DateTime.MinValue? DateTime.MinValue: endTimeUtc.ToLocalTime();

		[DataObservable]
		public bool isInPeriod
		{
			get
			{
				TimePeriod timePeriod= nearestTimePeriod;

				return timePeriod? timePeriod.isInPeriod: false;
			}
		}

		//MARK:- this is timer func
		[DataObservable]
		public virtual TimeSpan leftStartTime
		{
			get
			{
				// Read once so the sentinel check and the subtraction use the same chosen period.
				var _startTimeUtc= startTimeUtc;
				if( _startTimeUtc== DateTime.MaxValue || _startTimeUtc== DateTime.MinValue)
					return TimeSpan.MaxValue;

				return _startTimeUtc- Clock.UtcNow;
			}
		}

		//MARK:- this is timer func
		[DataObservable]
		public virtual TimeSpan leftEndTime
		{
			get
			{
				var _endTimeUtc= endTimeUtc;
				if( _endTimeUtc== DateTime.MaxValue || _endTimeUtc== DateTime.MinValue)
					return TimeSpan.Zero;

				return _endTimeUtc- Clock.UtcNow;
			}
		}

		public void SetupFromThis()
		{
			GetComponents(timePeriodList);
		}

		public void SetupFromChildren()
		{
			// The true argument includes components on inactive children.
			GetComponentsInChildren<TimePeriod>(true, timePeriodList);
		}

		public TimePeriod GetNearestTimePeriod(DateTime timeUtc, bool exceptInPeriod= false, Func<TimePeriod, bool> isValidPeriod= null)
		{
			// Windows running at timeUtc win over upcoming ones, and among running windows the
			// latest start wins. Without a running window, the earliest upcoming start wins. Null,
			// inactive, filtered-out and MaxValue-start periods are skipped.
			var isInPeriodCount= false;
			var nearestStartTimeUtc= DateTime.MaxValue;
			TimePeriod nearestTimePeriod= null;
			foreach( var timePeriod in timePeriodList)
			{
				if( ! timePeriod || ! timePeriod.isActive)
					continue;

				if( isValidPeriod!= null && ! isValidPeriod(timePeriod))
					continue;

				var startTimeUtc= timePeriod.GetStartTimeUtc(timeUtc);

				if( startTimeUtc== DateTime.MaxValue)
					continue;

				bool isValidTimePeriod= false;
				if( timePeriod.IsInPeriod(timeUtc))
				{
					if( exceptInPeriod)// we don't need to get it's start time
					{
						// With exceptInPeriod, a running window is ranked as upcoming by its next
						// start instead of its current one.
						startTimeUtc= timePeriod.GetNextStartTimeUtc(timeUtc);

						if( startTimeUtc== DateTime.MaxValue)
							continue;
					}
					else// we need in period
					{
						isValidTimePeriod= true;
					}
				}
					
				//start check time period
				if( isValidTimePeriod)
				{
					// The first running window replaces any upcoming pick made earlier in the
					// loop.
					if( ! isInPeriodCount)
					{
						nearestStartTimeUtc= startTimeUtc;
						nearestTimePeriod= timePeriod;
						isInPeriodCount= true;
					}
					else if( nearestStartTimeUtc< startTimeUtc)
					{
						nearestStartTimeUtc= startTimeUtc;
						nearestTimePeriod= timePeriod;
					}
				}
				else if( isInPeriodCount)// in period count > 0 we can't change when it's not in period
				{
					// Once a running window is held, upcoming windows can no longer replace it.
					continue;
				}

				// Applies only to upcoming windows; running ones were ranked above by latest
				// start.
				if( ! isValidTimePeriod && startTimeUtc< nearestStartTimeUtc)
				{
					nearestStartTimeUtc= startTimeUtc;
					nearestTimePeriod= timePeriod;
				}
			}

			return nearestTimePeriod;
		}
	}
}
