/*
 * Fans analytics calls out to every live Analyzer in analyzerList. Sessions start in OnPostAwake
 * and follow the app status: they stop on Quitting and start again on Normal. A changed user id,
 * events and purchases are passed to each analyzer in list order. The status handler is added in
 * OnPostAwake and removed in OnDestroy, so a destroyed manager gets no further status callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace NorneFen.Analytics
{
    public class AnalyticsManager : ManagerBase<AnalyticsManager>
    {
        private   Guid mUserId;
        public    List<Analyzer> analyzerList = new List<Analyzer>();

        public    Guid userId
        {
            get { return mUserId; }
            set
            {
                // Setting the same Guid again does nothing, so analyzers are told only about real
                // changes.
                if (mUserId == value) return;

                mUserId = value;
                OnChangeUserId();
            }
        }

        public override void OnPostAwake()
        {
            base.OnPostAwake();

            AppManager.onChangeAppStatus.Add(OnChangedAppStatus);

            TraverseAnalyzer(
                (analyzer) =>
                {
                    analyzer.StartSession();
                }
            );
        }

        protected virtual void OnDestroy()
        {
            AppManager.onChangeAppStatus.Remove(OnChangedAppStatus);
        }

        protected virtual void OnChangedAppStatus(AppManager.Status oldStatus, AppManager.Status newStatus)
        {
            // Statuses other than Quitting and Normal are ignored.
            switch(newStatus)
            {
                case AppManager.Status.Quitting :
                    TraverseAnalyzer(
                        (analyzer) =>
                        {
                            analyzer.StopSession();
                        }
                    );
                    break;

                case AppManager.Status.Normal :
                    TraverseAnalyzer(
                        (analyzer) =>
                        {
                            analyzer.StartSession();
                        }
                    );
                    break;
            }
        }

        protected virtual void OnChangeUserId()
        {
            // The Guid is turned into a string once, and that same string is passed to every
            // analyzer.
            var _userId = userId.ToString();

            TraverseAnalyzer(
                (analyzer) =>
                {
                    analyzer.SetUserId(_userId);
                }
            );
        }

        public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value = 0)
        {
            // Only null is replaced, so an empty label is sent as it is; for example
            // LogEvent("UI", "Tap", null) sends the label "Tap".
            if(eventLabel == null)
            {
                eventLabel = eventAction;
            }

            TraverseAnalyzer(
                (analyzer) =>
                {
                    analyzer.LogEvent(eventCategory, eventAction, eventLabel, value);
                }
            );
        }

        public void LogIAP(string transId, string itemName, string SKU, string category, double price, long quantity, string currency)
        {
            TraverseAnalyzer(
                (analyzer) =>
                {
                    analyzer.LogIAP(transId, itemName, SKU, category, price, quantity, currency);
                }
            );
        }

        protected virtual void TraverseAnalyzer(Action<Analyzer> onTraverse)
        {
            for (int i = 0; i < analyzerList.Count; i++)
            {
                // Unity's bool conversion skips empty slots and destroyed components, so one
                // missing analyzer does not stop the others.
                if (analyzerList[i])
                {
                    onTraverse(analyzerList[i]);
                }
            }
        }
    }
}
