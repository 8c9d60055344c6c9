/*
 * A scoped timer for a using block: construction starts a PerfTimer under the tag, and disposal
 * stops it. It logs the timer when it is a top-level timer that ran for at least logTime seconds.
 * If PerfTimer is off at construction, no timer is started.
 */
using UnityEngine;
using System;

namespace NorneFen
{
    public struct PerfTimerRegion : IDisposable
    {
        PerfTimer mTimer;

        float mLogTime;

        public PerfTimerRegion(string tag, bool reset = false, bool profile = true, float logTime = 0.5f)
        {
            if (!PerfTimer.usePerfTimer) { mTimer = null; mLogTime = 0f; return; }

            mTimer = PerfTimer.Start(tag, reset, profile);
            
            mLogTime = logTime;
        }

        public PerfTimer timer { get { return mTimer; } }

        void System.IDisposable.Dispose()
        {
            if (!PerfTimer.usePerfTimer) return;

            mTimer.Stop();

            if (mTimer.parentTimer == PerfTimer.rootTimer && mTimer.lastElapsedSeconds >= mLogTime)
                LogMon.Log(string.Format("PerfTimerRegion.Dispose() : {0}\n{1}", mTimer.tag, mTimer.ToString()));
        }

    }
}
