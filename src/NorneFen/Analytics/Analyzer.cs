/*
 * Base component that each analytics backend derives from; AnalyticsManager calls these members on
 * every entry in its list for sessions, user ids, events and purchases.
 */
using UnityEngine;

namespace NorneFen.Analytics
{
    public abstract class Analyzer : MonoBehaviour
    {
        public abstract    string    analyzerName    { get; }

        public abstract    void      StartSession();
        public abstract    void      StopSession();
        public abstract    void      SetUserId(string userId);
        public abstract    void      LogEvent(string eventCategory, string eventAction, string eventLabel, long value);
        public abstract    void      LogIAP(string transId, string itemName, string SKU, string category, double price, long quantity, string currency);
    }
}
