/*
 * Inspector component whose buttons copy PerfTimer.GetReport into the multi-line result field or
 * reset every PerfTimer.
 */
using UnityEngine;

namespace NorneFen.Util
{
    public class PerfTimerComponent : MonoBehaviour 
    {
        [TextArea(20,100)]
        public string result;

        [EditorButton("PrintPerfTimers")]
        public bool printPerfTimers;

        public void PrintPerfTimers()
        {
            result = PerfTimer.GetReport();
        }

        [EditorButton("ResetPrefTimers")]
        public bool resetPrefTimers;

        public void ResetPrefTimers()
        {
            PerfTimer.ResetAll();
        }
    }
}
