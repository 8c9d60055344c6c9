/*
 * Builds a tree of named timers for measuring code sections, with one root per managed thread that
 * the static entry points use. Start, AddItem and SetActive descend through each level's active
 * sub timer, so a new tag nests under the deepest timer still running. Stop on that timer clears
 * its parent's active link, which unwinds one level. Time is only measured while useStopWatch is
 * set; otherwise only counts and the profiling flag change. Sub timers come from ObjectPoolManager
 * and go back through Dispose, and GetReport sorts and prints the calling thread's tree as
 * indented text.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;
using System;
using System.Threading;

namespace NorneFen
{
    public class PerfTimer
    {
        /// <summary>
        /// Checked only by the static Start, which returns null when this is false, so callers of
        /// Start must allow for a null result.
        /// </summary>
        public static bool usePerfTimer = true;
        static Dictionary<int, PerfTimer> mRootTimers = new Dictionary<int, PerfTimer>();
        public static int maxTimerCount = 100000;
        /// <summary>
        /// Raised by Init and lowered by Dispose, so it counts timers initialised and not yet
        /// disposed.
        /// </summary>
        public static int timerCount = 0;

        public object lockObject = new object();

        public static PerfTimer rootTimer
        {
            get
            {
                // Keying by thread gives each thread its own root, so the static entry points
                // build a separate tree per thread.
                int theadID = Thread.CurrentThread.ManagedThreadId;
                PerfTimer rootTimer;
                if (!mRootTimers.TryGetValue(theadID, out rootTimer))
                {
                    rootTimer = new PerfTimer(string.Format("Root_{0}", theadID), null);
                    mRootTimers.Add(theadID, rootTimer);
                }
                return rootTimer;
            }
        }

        /// <summary>
        /// watch times the span from _Start to Stop; itemWatch runs beside it and is restarted by
        /// _AddItem to time the gap between consecutive items.
        /// </summary>
        public readonly Stopwatch watch = new Stopwatch();
        public readonly Stopwatch	itemWatch	= new Stopwatch();
		
        int mCount;

        /// <summary>
        /// Children are held twice, the list for report order and the dictionary for lookup by tag;
        /// GetSubTimer, _RemoveSubTimer and Reset keep both in step.
        /// </summary>
        List<PerfTimer> mTimerList = new List<PerfTimer>();
        Dictionary<string, PerfTimer> mTimerDict = new Dictionary<string, PerfTimer>();
        PerfTimer			mParentTimer;
        /// <summary>
        /// While set, the string-based _Start, _AddItem and _SetActive forward to this child
        /// instead of acting at this level.
        /// </summary>
        PerfTimer			mActiveSubTimer;

        public static string depthString = "  ";
        static int mDepth = 0;

        /// <summary>
        /// Off by default, in which case no time is recorded and reports show zero for last, total,
        /// average and max.
        /// </summary>
        public static bool useStopWatch = false;
        
        public string					tag					{ get; private set; }
        /// <summary>
        /// Joins tags from the root down, e.g. Root_1/Load/Parse for Parse under Load under thread
        /// 1's root.
        /// </summary>
        public string					tagHierarchy			{ get { return parentTimer == null ? tag : parentTimer.tagHierarchy + "/" + tag; } }
        public double					averageSeconds			{ get { return count == 0 ? 0d : totalElapsedSeconds / count; } }
        /// <summary>
        /// Largest average in this subtree: a child averaging 0.01s with a grandchild at 0.05s
        /// yields 0.05s, which is what Sort ranks by.
        /// </summary>
        public double					maxAverageSeconds		{ get {
            double maxAverage = averageSeconds;
            for(int i=0 ; i<mTimerList.Count ; ++i)
            {
                double max = mTimerList[i].maxAverageSeconds;
                if (max > maxAverage)
                    maxAverage = max;
            }
            return maxAverage;
        } }
        public int						count					{ get { return mCount; } }
        public double					lastElapsedSeconds		{ get; private set; }
        public double					totalElapsedSeconds		{ get; private set; }
        public double					maxElapsedSeconds		{ get; private set; }
        public PerfTimer				parentTimer				{ get { return mParentTimer; } }
        public PerfTimer				activeSubTimer			{ get { return mActiveSubTimer; } }
        public bool						useProfiling			{ get; private set; }
        public bool						isProfiling				{ get; private set; }

        /// <summary>
        /// A timer made this way has no tag or parent until Init runs, as GetSubTimer does after
        /// taking one from ObjectPoolManager.
        /// </summary>
        public PerfTimer()
        {
        }

        public PerfTimer(string tag, PerfTimer parentTimer)
        {
            Init(tag, parentTimer, true);
        }

        ~PerfTimer()
        {
        }

        /// <summary>
        /// Sets identity only and leaves counts alone; a timer that went through Dispose was
        /// already zeroed by Reset.
        /// </summary>
        public void Init(string tag, PerfTimer parentTimer, bool profile)
        {
            this.tag = tag;
            this.mParentTimer = parentTimer;

            useProfiling = profile;

            ++timerCount;
        }

        public void Dispose()
        {
            if( isProfiling )
            {
                LogMon.LogError("PerfTimer.Dispose() error : isProfiling (" + tagHierarchy + "), Frame (" + Time.frameCount + ")", null);
            }

            // Reset disposes every child first, so disposing a timer releases its whole subtree.
            Reset();
            if (mParentTimer != null)
            {
                // Detaching before the pool return stops the parent from reporting or handing out
                // this instance again.
                mParentTimer._RemoveSubTimer(this);
                mParentTimer = null;
            }

            isProfiling = false;
            useProfiling = false;

            --timerCount;

            ObjectPoolManager.Return(this);
        }
        
        /// <summary>
        /// Count is kept by _Start, not here, so average is total divided by the number of starts.
        /// </summary>
        private void AddElapsedSeconds(double seconds)
        {
            if (seconds > maxElapsedSeconds) maxElapsedSeconds = seconds;
            lastElapsedSeconds = seconds;
            totalElapsedSeconds += seconds;
        }
        
        public void _Start()
        {
            lock (lockObject)
            {
                // Counted even with useStopWatch off, so report counts are valid without timing.
                ++mCount;

                if (useStopWatch)
                {
                    watch.Start();
                    itemWatch.Start();
                }

                // Off the main thread the call is counted but isProfiling stays false.
                if (useProfiling && AppManager.isMainThread)
                {
                    isProfiling = true;
                }
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                if (useStopWatch)
                {
                    watch.Stop();
                    // ElapsedMilliseconds is whole milliseconds, so 1234.9 ms is recorded as
                    // 1.234s.
                    AddElapsedSeconds(watch.ElapsedMilliseconds / 1000d);
                    // Resetting makes the next _Start measure a fresh span instead of adding to
                    // this one.
                    watch.Reset();
                    itemWatch.Reset();
                }

                if (isProfiling)
                {
                    isProfiling = false;
                }

                if (mParentTimer != null)
                {
                    // Clearing the parent's link makes later string-based calls start siblings
                    // beside this timer instead of nesting inside it.
                    mParentTimer.ResetActiveTimer();
                }
            }
        }
        
        public void ResetActiveTimer()
        {
            mActiveSubTimer = null;
        }

        public void Reset()
        {
            lock (lockObject)
            {
                mCount = 0;
                lastElapsedSeconds = 0d;
                totalElapsedSeconds = 0d;
                maxElapsedSeconds = 0d;
                mActiveSubTimer = null;

                // The dictionary is emptied and each child's parent cut before its Dispose, so
                // that Dispose does not call _RemoveSubTimer and change mTimerList while this loop
                // walks it.
                mTimerDict.Clear();
                for (int i = 0; i < mTimerList.Count; ++i)
                { 
                    mTimerList[i].mParentTimer = null;
                    mTimerList[i].Dispose();
                }
                mTimerList.Clear();

                if (useStopWatch)
                {
                    watch.Reset();
                    itemWatch.Reset();
                }
            }
        }
        
        /// <summary>
        /// Looks only at direct children of the calling thread's root and does not follow active
        /// timers; with add false an unknown tag returns null.
        /// </summary>
        public static PerfTimer GetTimer(string tag, bool add = true, bool profile = true)
        {
            // mLockObject serialises the static entry points other than GetReport, including lazy
            // creation of root entries.
            lock (mLockObject)
            {
                return rootTimer.GetSubTimer(tag, add, profile);
            }
        }

        public static void ResetAll()
        {
            lock (mLockObject)
            {
                rootTimer.Reset();
            }
        }

        public static PerfTimer Start(string tag, bool reset = false, bool profile = true)
        {
            if (!usePerfTimer)
            {
                return null;
            }

            lock (mLockObject)
            {
                return rootTimer._Start(tag, reset, profile);
            }
        }

        /// <summary>
        /// Makes a tag the active child without starting or counting it, so following Start calls
        /// nest under it.
        /// </summary>
        public static PerfTimer SetActive(string tag)
        {
            lock (mLockObject)
            {
                return rootTimer._SetActive(tag);
            }
        }

        public static PerfTimer AddItem(string subTag, bool profile = true)
        {
            lock (mLockObject)
            {
                return rootTimer._AddItem(subTag, profile);
            }
        }

        public PerfTimer _Start(string subTag, bool reset, bool profile)
        {
            // Off the main thread the new timer is never flagged for profiling, whatever the
            // caller asked.
            if (!AppManager.isMainThread)
            {
                profile = false;
            }

            lock (lockObject)
            {
                if (mActiveSubTimer != null)
                {
                    // With root active on A and A active on B, Start("C") creates C under B and
                    // makes it B's active child.
                    return mActiveSubTimer._Start(subTag, reset, profile);
                }

                PerfTimer subTimer = GetSubTimer(subTag, true, profile);
                if (reset)
                    subTimer.Reset();
                subTimer._Start();
                mActiveSubTimer = subTimer;
                return subTimer;
            }
        }

        public PerfTimer _AddItem(string subTag, bool profile)
        {
            lock (lockObject)
            {
                if (mActiveSubTimer != null)
                {
                    return mActiveSubTimer._AddItem(subTag, profile);
                }

                // _Start then Stop records one occurrence; with stopwatches on, that adds the
                // near-zero start-to-stop span before the interval below.
                PerfTimer subTimer = _Start(subTag, false, profile);
					subTimer.Stop();
                if( useStopWatch )
                {
					// The time since this level's _Start or previous item goes to the item:
					// started at 0s, items at 0.3s and 0.5s get 0.3s and 0.2s.
					itemWatch.Stop ();
					subTimer.AddElapsedSeconds ( itemWatch.ElapsedMilliseconds / 1000d );
					itemWatch.Reset ();
					itemWatch.Start ();
                }
                return subTimer;
            }
        }

        /// <summary>
        /// Unlike _Start, it takes the profiling flag from this timer and takes no lock.
        /// </summary>
        public PerfTimer _SetActive(string subTag)
        {
            if (mActiveSubTimer != null)
            {
                return mActiveSubTimer._SetActive(subTag);
            }

            PerfTimer subTimer = GetSubTimer(subTag, true, useProfiling);
            mActiveSubTimer = subTimer;
            return subTimer;
        }

        /// <summary>
        /// Orders children by descending maxAverageSeconds at every level, and the order stays for
        /// later reports.
        /// </summary>
        public void Sort()
        {
            mTimerList.Sort(CompareTimer);
            for (int i = 0; i < mTimerList.Count; ++i)
            {
                mTimerList[i].Sort();
            }
        }
        
        int CompareTimer(PerfTimer t1, PerfTimer t2)
        {
            double average1= t1.maxAverageSeconds;
                double average2 = t2.maxAverageSeconds;
            if (average1 > average2)
            {
                return -1;
            }
            else if (average1 < average2)
            {
                return 1;
            }
                return 0;
        }

        /// <summary>
        /// Tags are unique per parent; the same tag under two parents gives two separate timers.
        /// </summary>
        public PerfTimer GetSubTimer(string subTag, bool add, bool profile)
        {
            lock (lockObject)
            {
                PerfTimer result;
                if (!mTimerDict.TryGetValue(subTag, out result))
                {
                    if (!add)
                        return null;

                    result = ObjectPoolManager.New<PerfTimer>(int.MaxValue);
                    result.Init(subTag, this, profile);
                    mTimerDict.Add(subTag, result);
                    mTimerList.Add(result);
                }

                return result;
            }
        }

        public void _RemoveSubTimer(PerfTimer subTimer)
        {
            lock (lockObject)
            {
                if (mTimerDict.Remove(subTimer.tag))
                    mTimerList.Remove(subTimer);
            }
        }

        public override string ToString()
        {
            string result = string.Empty;
            // With the default depthString a grandchild of the root is indented four spaces.
            for (int i = 0; i < mDepth; ++i)
            {
                result += depthString;
            }
            
            double total = 0d, average = 0d;
            if (useStopWatch)
            {
                // Adding the current watch reading shows a running timer's partial span in its
                // total.
                total = totalElapsedSeconds + watch.ElapsedMilliseconds / 1000d;
                average = count == 0 ? 0d : total / count;
            }

            result = string.Format("{0}{1}({2}) - l : {3,8:#0.0000}s, t : {4,8:#0.0000}s, a : {5,8:#0.0000}s, m : {6,8:#0.0000}\n"
                , result, tag, count, lastElapsedSeconds, total, average, maxElapsedSeconds);

            // Children print one level deeper, and the depth is restored after them.
            ++mDepth;
            for (int i = 0; i < mTimerList.Count; ++i)
            {
                result += mTimerList[i].ToString();
            }
            --mDepth;

            return result;
        }

        static object mLockObject = new object();
        public static string GetReport()
        {
            rootTimer.Sort();
            return rootTimer.ToString();
        }
    }
}
