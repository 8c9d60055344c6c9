/*
 * Keeps running statistics for a repeated event. It tracks how many times the event was counted,
 * on how many distinct days, weeks, months and years, and the current consecutive streak for each
 * of those periods. Count compares each new time with lastCountTime, hands the first count to
 * SetFirst, then raises change events and republishes data. The counters are private fields
 * serialized by Json.NET in opt-in mode, so they persist but cannot be set from outside. Reset
 * returns everything to the empty state.
 */
using System;
using Newtonsoft.Json;

namespace NorneFen.Stats {
    [JsonObject(MemberSerialization.OptIn)]
    public class CountStats : IDataContainer {
        [JsonProperty] int mTotalCounts;
        [JsonProperty] int mTotalDays;
        [JsonProperty] int mTotalWeeks;
        [JsonProperty] int mTotalMonths;
        [JsonProperty] int mTotalYears;
        /// <summary>
        /// The cont fields hold streak lengths: the number of back-to-back periods, ending with the
        /// latest one, that have at least one count.
        /// </summary>
        [JsonProperty] int mContDays;
        [JsonProperty] int mContWeeks;
        [JsonProperty] int mContMonths;
        [JsonProperty] int mContYears;

        [JsonProperty]
        public DateTime mLastCountTime = DateTime.MinValue;

        [DataObservable]
        public DateTime lastCountTime {
            get { return mLastCountTime; }
            set { mLastCountTime = value; }
        }
        [DataObservable]
        public int totalCounts { get { return mTotalCounts; } }
        [DataObservable]
        public int totalDays { get { return mTotalDays; } }
        [DataObservable]
        public int totalWeeks { get { return mTotalWeeks; } }
        [DataObservable]
        public int totalMonths { get { return mTotalMonths; } }
        [DataObservable]
        public int totalYears { get { return mTotalYears; } }
        [DataObservable]
        public int contDays { get { return mContDays; } }
        [DataObservable]
        public int contWeeks { get { return mContWeeks; } }
        [DataObservable]
        public int contMonths { get { return mContMonths; } }
        [DataObservable]
        public int contYears { get { return mContYears; } }
        
        /// <summary>
        /// Day events fire on every accepted count, even when the value is unchanged; week, month
        /// and year events fire only when that period changed.
        /// </summary>
        public EventDelegates1<int> onChangeTotalDays = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeTotalWeeks = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeTotalMonths = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeTotalYears = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeContDays = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeContWeeks = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeContMonths = new EventDelegates1<int>();
        public EventDelegates1<int> onChangeContYears = new EventDelegates1<int>();

        public virtual void Count(DateTime countTime) {
            // With no previous time or no counts, this count becomes the first one, and all totals
            // and streaks start at one.
            if (lastCountTime == DateTime.MinValue || mTotalCounts == 0) {
                SetFirst(countTime);
                return;
            }
            // A time earlier than the last one is ignored entirely, including for totalCounts.
            if (countTime < lastCountTime) return;
            var newDate = countTime.Date;
            var lastDate = lastCountTime.Date;

            mTotalCounts ++;
            // Covers stored data that has counts but a zero day total; the day figures start at
            // one without comparing dates.
            if (mTotalDays == 0) {
                mTotalDays = 1;
                mContDays = 1;
            } else if (newDate != lastDate) {
                mTotalDays ++;
                if (lastDate.AddDays(1) == newDate) mContDays ++;
                else mContDays = 1;
            }
            var needUpdateWeek = false;
            // Weeks start on Sunday: subtracting DayOfWeek, where Sunday is 0, moves a Wednesday
            // back three days to its Sunday.
            var newStartWeek = newDate.AddDays(-(int)countTime.DayOfWeek);
            var lastStartWeek = lastDate.AddDays(-(int)lastCountTime.DayOfWeek);
            if (mTotalWeeks == 0) {
                mTotalWeeks = 1;
                mContWeeks = 1;
                needUpdateWeek = true;
            } else if (lastStartWeek != newStartWeek) {
                mTotalWeeks ++;
                // The streak continues only when the new week starts exactly seven days after the
                // last one.
                if (lastStartWeek.AddDays(7) == newStartWeek) mContWeeks ++;
                else mContWeeks = 1;
                needUpdateWeek = true;
            }
            var needUpdateMonth = false;
            // Steps back to day 1 of the month; for day 17 that is 16 days back.
            var newMonth = newDate.AddDays(-newDate.Day + 1);
            var lastMonth = lastDate.AddDays(-lastDate.Day + 1);
            if (mTotalMonths == 0) {
                mTotalMonths = 1;
                mContMonths = 1;
                needUpdateMonth = true;
            } else if (lastMonth != newMonth) {
                mTotalMonths ++;
                // Consecutive when the new month start equals the last month start plus one month,
                // which also covers December to January.
                if (lastMonth.AddMonths(1) == newMonth) mContMonths ++;
                else mContMonths = 1;
                needUpdateMonth = true;
            }
            var needUpdateYear = false;
            if (mTotalYears == 0) {
                mTotalYears = 1;
                mContYears = 1;
            } else if (lastDate.Year != newDate.Year) {
                mTotalYears ++;
                // Years are compared by number only, so year n followed by year n+1 extends the
                // streak.
                if (lastDate.Year + 1 == newDate.Year) mContYears ++;
                else mContYears = 1;
                needUpdateYear = true;
            }

            // Stored only after all comparisons, because they read the previous time.
            mLastCountTime = countTime;
            onChangeTotalDays.Invoke(mTotalDays);
            onChangeContDays.Invoke(mContDays);
            if (needUpdateWeek) {
                onChangeTotalWeeks.Invoke(mTotalWeeks);
                onChangeContWeeks.Invoke(mContWeeks);
            }
            if (needUpdateMonth) {
                onChangeTotalMonths.Invoke(mTotalMonths);
                onChangeContMonths.Invoke(mContMonths);
            }
            if (needUpdateYear) {
                onChangeTotalYears.Invoke(mTotalYears);
                onChangeContYears.Invoke(mContYears);
            }
            this.UpdateData();
        }

        public virtual void Reset() {
            // The zeroed state sends the next Count through SetFirst; no change events are raised
            // here, only UpdateData.
            mLastCountTime = DateTime.MinValue;
            mTotalCounts = 0;
            mTotalDays = 0;
            mTotalWeeks = 0;
            mTotalMonths = 0;
            mTotalYears = 0;
            mContDays = 0;
            mContWeeks = 0;
            mContMonths = 0;
            mContYears = 0;
            this.UpdateData();
        }

        public virtual void SetFirst(DateTime now) {
            // Does not check the current totals; it sets all of them to one and raises all eight
            // change events.
            mLastCountTime = now;
            mTotalCounts = 1;
            mTotalDays = 1;
            mTotalWeeks = 1;
            mTotalMonths = 1;
            mTotalYears = 1;
            mContDays = 1;
            mContWeeks = 1;
            mContMonths = 1;
            mContYears = 1;
            
            onChangeTotalDays.Invoke(mTotalDays);
            onChangeContDays.Invoke(mContDays);
            onChangeTotalWeeks.Invoke(mTotalWeeks);
            onChangeContWeeks.Invoke(mContWeeks);
            onChangeTotalMonths.Invoke(mTotalMonths);
            onChangeContMonths.Invoke(mContMonths);
            onChangeTotalYears.Invoke(mTotalYears);
            onChangeContYears.Invoke(mContYears);
            this.UpdateData();
        }
    }
}
