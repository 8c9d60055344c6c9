/*
 * Shows one Timer on any of a Text, an Image fill, a Slider and a SliderController found on or
 * assigned to the GameObject. The timer is found through DataManager, either directly by timerName
 * or as the timerKey entry of a Timers collection named by timersName. Awake registers this
 * component as an observer, and each data notification re-resolves the timer in SetupTimerData,
 * moves the onComplete and onRefresh handlers to it and calls UpdateTimer. UpdateTimer shows or
 * hides the GameObject and draws once, and LateUpdate redraws every frame while the timer is
 * active, plus once after a refresh or collection change.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using NorneFen;
using NorneFen.Util;  // For Extensions.

namespace NorneFen.UI
{
    public class TimerDisplayer : MonoBehaviour, IDataObserver
    {
        public bool _debug = false;
        /// <summary>
        /// Per-component logging also needs the app-wide debug mode.
        /// </summary>
        public bool debug { get { return _debug && AppManager.debugMode; } }
        
        //
        // Resources
        //
        public Text textTimer = null;
        /// <summary>
        /// Shows the time to the next integer value instead of the time to the end.
        /// </summary>
        public bool displayToInt = false;
        public Image imageTimer = null;
        public Slider sliderTimer = null;
        public SliderController sliderControllerTimer = null;
        /// <summary>
        /// Image fill shows the remaining share (1 - progress) when true, progress when false;
        /// progress 0.25 fills 0.75.
        /// </summary>
        public bool displayRemainImage = true;
        /// <summary>
        /// Applies to both the Slider and the SliderController.
        /// </summary>
        public bool displayRemainSlider = false;
        /// <summary>
        /// Uses Timer.remainTimeIfStart, which shows the full span once the timer has ended instead
        /// of zero.
        /// </summary>
        public bool use_RemainTimeIfStart = false;
        
        public bool hideWhenInactive = true;
        public bool hideWhenNull = false;
        
        //
        // Serialize variable.
        //
        [DataContainer]
        public DataContainer dataContainer = null;
        
        [DataContainerItem(typeof(Timer))]
        public string timerName = null;
        
        [DataContainerItem(typeof(Timers))]
        public string timersName = null;
        /// <summary>
        /// Key passed to Timers.GetTimer when the timer comes from a collection; unused with
        /// timerName.
        /// </summary>
        public string timerKey = null;
        
        /// <summary>
        /// Formats through the TimerManager singleton with displayFormat when it exists; otherwise
        /// numUnits decides.
        /// </summary>
        public bool displayWithTimerManager = true;
        /// <summary>
        /// Localization key, looked up in LocalizationManager and shown instead of the time once
        /// remaining time is zero.
        /// </summary>
        [Localization]
        public string textOnComplete = null;

        [TimeDisplayFormat]
        public string displayFormat = null;

        // If NumUnits is 0, all the units will be displayed.
        // This Property will be used when displayFormat is null.
        [Description("If NumUnits is 0, all the units will be displayed.\nNumUnits will be used when displayFormat is null.")]
        public int numUnits = 2;
        
        // not serialize.
        private Timers mTimers = null;
        private Timer mTimer = null;
        /// <summary>
        /// Held only for the type check during registration.
        /// </summary>
        private DataManager.DataItem mDataItem = null;
        private string mFullPath = null;
        /// <summary>
        /// Requests one more draw even for an inactive timer; LateUpdate resets it to the timer's
        /// active state.
        /// </summary>
        private bool mNeedDisplay = true;

        //
        // Unity.
        //
        protected virtual void Awake()
        {
            mFullPath = UnityUtil.GetHierarchyPath(transform);
            
			// Components left unassigned are taken from the same GameObject; any still missing are
			// simply not drawn.
			if (!textTimer) textTimer = GetComponent< Text >();
			if (!imageTimer) imageTimer = GetComponent< Image >();
			
            // A SliderController and a Slider are each looked up when not assigned.
            if (!sliderControllerTimer) {
                sliderControllerTimer = GetComponent< SliderController >();
            }
            if (!sliderTimer) {
                sliderTimer = GetComponent< Slider >();
            }
            
            RegisterObserver();
            
			// The static event is shared by all timers and outlives this component, so OnDestroy
			// must remove this handler.
			Timer.onChangeActive.Add(OnChangeTimerActive);
        }

        protected virtual void OnDestroy()
        {
            // Handlers are removed so the collection, DataManager and the static event stop
            // calling a destroyed component.
            if (mTimers != null) mTimers.onChangedTimers.Remove(OnChangeTimers);
            if (ManagerBase< DataManager >.instance) ManagerBase< DataManager >.instance.UnregisterObserver(this);
            
			Timer.onChangeActive.Remove(OnChangeTimerActive);
        }

        //
        // Method.
        //
        protected virtual void RegisterObserver()
        {
            if (debug) LogMon.Log(string.Format("<b>" + "TimerDisplayer." + "RegisterObserver" + "() : " + "timerName({0}), timersName({1})" + "</b>", string.IsNullOrEmpty(timerName) ? string.Empty : timerName, string.IsNullOrEmpty(timersName) ? string.Empty : timersName), null);

            DataManager dataManager = ManagerBase< DataManager >.instance;
            // Without DataManager, a container or either name the component disables itself, which
            // stops LateUpdate.
            if (dataManager == null || dataContainer == null || (string.IsNullOrEmpty(timerName) && string.IsNullOrEmpty(timersName)))
            {
                enabled = false;
                return;
            }

			// timerName is checked first, so it wins when both names are set.
			if (!string.IsNullOrEmpty(timerName))
			{
                if (dataManager.GetPureDataItem(dataContainer.DataClass(), timerName, ref mDataItem) == false)
                {
                    LogMon.LogError("TimerDisplayer" + ".Start () error : DataManager.GetPureDataItem(" + dataContainer.DataClass().dataType + ", " + timerName + ") failed !!!", null);
                    enabled = false;
                    return;
                }

                // The item's declared type must be Timer or a subclass; anything else disables the
                // component.
                if (mDataItem.dataType != typeof(Timer) && mDataItem.dataType.IsSubclassOf(typeof(Timer)) == false)
                {
                    LogMon.LogError("TimerDisplayer" + ".Start () error : DataItem (" + timerName + ") is not Timer !!!", null);
                    enabled = false;
                    return;
                }
                
                // Behavior.
                dataContainer.RegisterObserver(timerName, this);
			}
			else if (!string.IsNullOrEmpty(timersName))
			{
                if (!string.IsNullOrEmpty(timersName) && dataManager.GetPureDataItem(dataContainer.DataClass(), timersName, ref mDataItem) == false)
                {
                    LogMon.LogError("TimerDisplayer" + ".Start () error : DataManager.GetPureDataItem(" + dataContainer.DataClass().dataType + ", " + timersName + ") failed !!!", null);
                    enabled = false;
                    return;
                }

                if (mDataItem.dataType != typeof(Timers) && mDataItem.dataType.IsSubclassOf(typeof(Timers)) == false)
                {
                    LogMon.LogError("TimerDisplayer" + ".Start () error : DataItem (" + timersName + ") is not Timer !!!", null);
                    enabled = false;
                    return;
                }
                
                // Behavior.
                dataContainer.RegisterObserver(timersName, this);
            }
        }
        
        protected virtual void OnChangeTimerActive(Timer timer)
        {
            // The static event fires for every timer, so only changes to the bound one are
            // handled.
            if (timer != mTimer)
                return;
            
            UpdateTimer();
        }

        public void OnUpdateData(IDataContainer container, string dataName, object dataValue, Type dataType)
        {
            // The notification's arguments are ignored; the timer is looked up again from scratch.
            SetupTimerData();
        }

		public void SetupTimerData(Timer timer = null)
		{
			if (debug) LogMon.Log(string.Format("<b>" + "TimerDisplayer" + "." + "SetupTimerData" + "() : " + "timerName({0}), timersName({1})" + "</b>", string.IsNullOrEmpty(timerName) ? string.Empty : timerName, string.IsNullOrEmpty(timersName) ? string.Empty : timersName), null);
			
			// Handlers leave the old timer first, so a rebind never leaves the component
			// subscribed to two timers or twice to one.
			if (mTimer != null)
			{
				mTimer.onComplete.Remove(OnCompleteTimer);
				mTimer.onRefresh.Remove(OnRefreshTimer);
			}
			mTimer = null;
			
			// An explicitly passed timer wins over both names.
			if (timer != null)
				mTimer = timer;
			else if (!string.IsNullOrEmpty(timerName)) {
                mTimer = ManagerBase< DataManager >.instance.GetDataValue(dataContainer, timerName) as Timer;
            } else if (!string.IsNullOrEmpty(timersName)) {
                mTimers = ManagerBase< DataManager >.instance.GetDataValue(dataContainer, timersName) as Timers;
                if (mTimers != null)
				{
					// Collection changes come back through OnChangeTimers, which re-picks the
					// entry for timerKey.
					mTimers.onChangedTimers.Add(OnChangeTimers);
					mTimer = mTimers.GetTimer(timerKey);
				}
            }
            
			if (mTimer != null)
			{
				mTimer.onComplete.Add(OnCompleteTimer);
				mTimer.onRefresh.Add(OnRefreshTimer);
			}
			
			UpdateTimer();
		}
        
        public void UpdateTimer()
        {
			if (debug) LogMon.Log(string.Format("<b>" + "TimerDisplayer" + "." + "UpdateTimer" + "() : " + "timerName({0}), timersName({1})" + "</b>", string.IsNullOrEmpty(timerName) ? string.Empty : timerName, string.IsNullOrEmpty(timersName) ? string.Empty : timersName), null);
			
			// Hide.
			bool show = true;
			// Hidden when no timer is bound and hideWhenNull is set, or when the bound timer is
			// inactive and hideWhenInactive is set; showing also re-enables a component that
			// registration disabled.
			if (mTimer == null && hideWhenNull)
				show = false;
			if (mTimer != null && mTimer.isActive == false && hideWhenInactive)
				show = false;
			
			if (show)
			{
				if (gameObject.activeSelf == false) gameObject.SetActive(true);
				if (enabled == false) enabled = true;
			}
			else
			{
				// Deactivating stops Unity calling LateUpdate but keeps every subscription, since
				// they are only removed in OnDestroy, so a later activation event can show it
				// again.
				if (gameObject.activeSelf == true) gameObject.SetActive(false);
			}
			
			// Called directly so the current state is drawn now, even on a GameObject just hidden.
			LateUpdate();
		}
		
		private void OnChangeTimers(Timers timers)
		{
			if (debug) LogMon.Log(string.Format("<b>" + "TimerDisplayer" + "." + "OnChangeTimers" + "() : " + "timerName({0}), timersName({1})" + "</b>", string.IsNullOrEmpty(timerName) ? string.Empty : timerName, string.IsNullOrEmpty(timersName) ? string.Empty : timersName), null);
			
			if (mTimer != null)
			{
				mTimer.onComplete.Remove(OnCompleteTimer);
				mTimer.onRefresh.Remove(OnRefreshTimer);
			}
			
			mTimer = (mTimers != null) ? mTimers.GetTimer(timerKey) : null;
			
			if (mTimer != null)
			{
				mTimer.onComplete.Add(OnCompleteTimer);
				mTimer.onRefresh.Add(OnRefreshTimer);
			}
			// Forces a draw of the newly picked timer even if it is inactive.
			mNeedDisplay = true;
			
			UpdateTimer();
		}

		protected virtual void LateUpdate()
		{
            if (debug) Debug();
            
            if (mTimer == null)
                return;
            
            // Inactive timers are drawn once after a change, then skipped until mNeedDisplay is
            // set again.
            if (mTimer.isActive == false && mNeedDisplay == false)
                return;
            
			TimeSpan remainTime = use_RemainTimeIfStart ? mTimer.remainTimeIfStart : mTimer.remainTime;
			// The completion test below uses remainTime, so displayToInt changes only the shown
			// time, not when textOnComplete appears.
			TimeSpan time = displayToInt ? mTimer.remainTimeToInt : remainTime;
		
			if (textTimer) {
				string timerText;
				// Text priority: completion text, then TimerManager formatting, then numUnits
				// units, then all units.
				if (remainTime <= TimeSpan.Zero && string.IsNullOrEmpty(textOnComplete) == false)
					timerText = LocalizationManager.instance.Get(textOnComplete);
				else if (displayWithTimerManager && ManagerBase< TimerManager >.instance)
					timerText = ManagerBase< TimerManager >.instance.ToString(time, displayFormat);
                else if (numUnits > 0)
                    timerText = NorneFen.Util.Generic.ToString(time, numUnits);
				else
                    timerText = NorneFen.Util.Generic.ToString(time);

				// Assigning only on change avoids rewriting an unchanged string every frame.
				if (textTimer.text != timerText)
					textTimer.text = timerText;
			}
			
			if (imageTimer)
				imageTimer.fillAmount = (float)(displayRemainImage ? mTimer.remainRate : mTimer.progressRate);
            
            if (sliderControllerTimer)
				sliderControllerTimer.value = (float)(displayRemainSlider ? mTimer.remainRate : mTimer.progressRate);
            
            if (sliderTimer)
				sliderTimer.value = (float)(displayRemainSlider ? mTimer.remainRate : mTimer.progressRate);
            
            // An active timer keeps drawing each frame; an inactive one gets this final draw and
            // then stops.
            mNeedDisplay = mTimer.isActive;
		}
		
		protected virtual void OnCompleteTimer(Timer timer)
		{
		}
		
		protected virtual void OnRefreshTimer(Timer timer)
		{
            // A refresh on an inactive timer gets one redraw on the next LateUpdate.
            mNeedDisplay = true;
        }

        private void Debug()
        {
        }
    }
}
