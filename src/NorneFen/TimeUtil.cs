/*
 * Extension methods that turn a TimeSpan into a whole number of days, hours, minutes or seconds,
 * plus a builder from float seconds. Each one truncates to its unit and then rounds or ceils only
 * the next smaller component divided by its unit size. The Total variants start from the whole
 * span, the others from the component alone.
 */
using System;
using UnityEngine;

namespace NorneFen
{
    public static class TimeUtil
    {
        public static int GetRoundedTotalDays(this TimeSpan timeSpan)
        {
            // Mathf.RoundToInt rounds halves to even, so 2 days 12 hours gives 2 and 2 days 13
            // hours gives 3; minutes play no part.
            return (int)timeSpan.TotalDays + Mathf.RoundToInt(timeSpan.Hours / 24f);
        }
        public static int GetCeiledTotalDays(this TimeSpan timeSpan)
        {
            // Any nonzero hour adds a day, e.g. 1 day 1 hour gives 2, while 1 day 30 minutes stays
            // 1.
            return (int)timeSpan.TotalDays + Mathf.CeilToInt(timeSpan.Hours / 24f);
        }

        public static int GetRoundedDays(this TimeSpan timeSpan)
        {
            // Days is only the day component, which for whole days matches the truncated total.
            return timeSpan.Days + Mathf.RoundToInt(timeSpan.Hours / 24f);
        }
        public static int GetCeiledDays(this TimeSpan timeSpan)
        {
            return timeSpan.Days + Mathf.CeilToInt(timeSpan.Hours / 24f);
        }

        public static int GetRoundedTotalHours(this TimeSpan timeSpan)
        {
            // For 1 day 2 hours 40 minutes, 26 whole hours plus a rounded 0.67 gives 27;
            // GetRoundedHours gives 2 + 1 = 3.
            return (int)timeSpan.TotalHours + Mathf.RoundToInt(timeSpan.Minutes / 60f);
        }
        public static int GetCeiledTotalHours(this TimeSpan timeSpan)
        {
            return (int)timeSpan.TotalHours + Mathf.CeilToInt(timeSpan.Minutes / 60f);
        }

        public static int GetRoundedHours(this TimeSpan timeSpan)
        {
            return timeSpan.Hours + Mathf.RoundToInt(timeSpan.Minutes / 60f);
        }
        public static int GetCeiledHours(this TimeSpan timeSpan)
        {
            return timeSpan.Hours + Mathf.CeilToInt(timeSpan.Minutes / 60f);
        }

        public static int GetRoundedTotalMinutes(this TimeSpan timeSpan)
        {
            return (int)timeSpan.TotalMinutes + Mathf.RoundToInt(timeSpan.Seconds / 60f);
        }
        public static int GetCeiledTotalMinutes(this TimeSpan timeSpan)
        {
            return (int)timeSpan.TotalMinutes + Mathf.CeilToInt(timeSpan.Seconds / 60f);
        }

        public static int GetRoundedMinutes(this TimeSpan timeSpan)
        {
            return timeSpan.Minutes + Mathf.RoundToInt(timeSpan.Seconds / 60f);
        }
        public static int GetCeiledMinutes(this TimeSpan timeSpan)
        {
            return timeSpan.Minutes + Mathf.CeilToInt(timeSpan.Seconds / 60f);
        }

        public static int GetRoundedTotalSeconds(this TimeSpan timeSpan)
        {
            // 500 milliseconds is exactly 0.5, which rounds to even and adds nothing.
            return (int)timeSpan.TotalSeconds + Mathf.RoundToInt(timeSpan.Milliseconds / 1000f);
        }
        public static int GetCeiledTotalSeconds(this TimeSpan timeSpan)
        {
            return (int)timeSpan.TotalSeconds + Mathf.CeilToInt(timeSpan.Milliseconds / 1000f);
        }

        public static int GetRoundedSeconds(this TimeSpan timeSpan)
        {
            return timeSpan.Seconds + Mathf.RoundToInt(timeSpan.Milliseconds / 1000f);
        }
        public static int GetCeiledSeconds(this TimeSpan timeSpan)
        {
            return timeSpan.Seconds + Mathf.CeilToInt(timeSpan.Milliseconds / 1000f);
        }

        public static TimeSpan FromSeconds(float seconds)
        {
            // The fraction becomes truncated milliseconds, e.g. 2.75 gives 2 seconds and 750
            // milliseconds.
            int _seconds = (int)seconds;
            return new TimeSpan(0, 0, 0, _seconds, (int)((seconds - _seconds) * 1000));
        }
    }
}
