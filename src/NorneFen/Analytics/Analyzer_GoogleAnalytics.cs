/*
 * Adapts the Analyzer calls to a GoogleAnalyticsV4 component, building an event hit or an item hit
 * from the arguments and handing it over. Every override returns at once when no component is
 * assigned, so the analyzer can stay in the manager's list without a tracker.
 */
using UnityEngine;

using NorneFen;

namespace NorneFen.Analytics
{
    public class Analyzer_GoogleAnalytics : Analyzer
    {
        public GoogleAnalyticsV4    googleAnalytics;

        public override string      analyzerName    { get { return "GoogleAnalytics"; } }

        protected virtual void Awake()
        {
            if(googleAnalytics)
            {
                // Uses the app version from AppManager when an instance exists, and falls back to
                // Application.version otherwise.
                googleAnalytics.bundleVersion = ManagerBase<AppManager>.instance ? ManagerBase<AppManager>.instance.appVersion : Application.version;
            }
        }

        public override void StartSession()
        {
            if(googleAnalytics == null) return;

            googleAnalytics.StartSession();
        }

        public override void StopSession()
        {
            if (googleAnalytics == null) return;

            googleAnalytics.StopSession();
        }

        public override void SetUserId(string userId)
        {
            if (googleAnalytics == null) return;

            // The string comes from AnalyticsManager, which formats its Guid before passing it on.
            googleAnalytics.SetUserIDOverride(userId);
        }

        public override void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
        {
            if (googleAnalytics == null) return;

            // Each field is copied straight from the arguments; the label has already had its null
            // replaced by the action in AnalyticsManager.
            var hitBuilder = new EventHitBuilder()
                    .SetEventCategory(eventCategory)
                    .SetEventAction(eventAction)
                    .SetEventLabel(eventLabel)
                    .SetEventValue(value)
                    ;

            googleAnalytics.LogEvent(hitBuilder);
        }

        public override void LogIAP(string transId, string itemName, string SKU, string category, double price, long quantity, string currency)
        {
            if (googleAnalytics == null) return;

            // A purchase is logged as one item hit that carries the transaction id, price,
            // quantity and currency code together.
            var hitBuilder = new ItemHitBuilder()
                    .SetTransactionID(transId)
                    .SetName(itemName)
                    .SetSKU(SKU)
                    .SetCategory(category)
                    .SetPrice(price)
                    .SetQuantity(quantity)
                    .SetCurrencyCode(currency)
                    ;

            googleAnalytics.LogItem(hitBuilder);
        }
    }
}
