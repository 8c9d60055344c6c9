/*
 * Supports shortcut slots and status signals. Slot items and candidates pass their clicks to the
 * owning UIShortcutSlots. An ISignal can be listed in several Signals collections, and it keeps a
 * back-list of those collections so that RemoveFromSignals can detach it from every one. Signals
 * raises add and remove events, and UISignals listens to them to create and destroy UISignal icons
 * cloned from a template. Timerless signals that share a sprite can stack into one icon.
 * TimerSignal binds to a named timer and stays registered only while that timer is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIShortcutSlotsCandidate")]
    public class UIShortcutSlotsCandidate : DataContainer
    {
        [NonSerialized]
        public UIShortcutSlots shortcutSlots;

        [NonSerialized]
        public int index;

        [DataObservable]
        [NonSerialized]
        public IShortcutItem shortcutItem;

        /// <summary>
        /// Candidates start out selected.
        /// </summary>
        private bool mIsSelected = true;

        [DataObservable]
        public bool isSelected
        {
            get
            {
                return mIsSelected;
            }

            set
            {
                this.CheckUpdateData("isSelected", ref mIsSelected, value);
            }
        }

        public virtual void OnClickCandidate()
        {
            // Unity's null test: a candidate without a slots owner, or whose owner is destroyed,
            // ignores the click.
            if (shortcutSlots)
            {
                shortcutSlots.OnClickCandidate(this);
            }
        }
    }

    [AddComponentMenu("NorneFen/NorneFen.GDK.UIShortcutSlotsItem")]
    public class UIShortcutSlotsItem : NorneFen.Grid.GridItem
    {
        public bool useShortcutOnClick;

        public UIShortcutSlots shortcutSlots
        {
            get
            {
                // Null when the grid is not a UIShortcutSlots; the members below dereference it
                // without a check.
                return mGrid as UIShortcutSlots;
            }
        }

        private IShortcutItem mShortcutItem;

        [DataObservable]
        public IShortcutItem shortcutItem
        {
            get
            {
                return mShortcutItem;
            }
            set
            {  
                this.CheckUpdateData("shortcutItem", ref mShortcutItem, value);
            }
        }

        protected override void InitItem()
        {
            base.InitItem();
            // The slot content comes from the grid by this item's index; RefreshSlot repeats the
            // same lookup after the bindings change.
            shortcutItem = shortcutSlots.GetShortcutItem(index);
        }

        protected override void OnClickItem(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnClickItem(eventData);

            // Base click handling always runs; using the shortcut is opt-in per item.
            if (useShortcutOnClick)
            {
                shortcutSlots.OnClickItem(this);
            }
        }

        public void RefreshSlot()
        {
            shortcutItem = shortcutSlots.GetShortcutItem(index);
        }

        public void ShowCandidate()
        {
            shortcutSlots.ToggleCandidates(this);
        }
    }
    
    public static class SignalExtension
    {
        /// <summary>
        /// Each pass shrinks the list: null entries are removed directly, and Signals.RemoveSignal
        /// removes that container from the back-list. A container type that did not do so would
        /// keep this loop running forever.
        /// </summary>
        public static void RemoveFromSignals(this ISignal signal)
        {
            while (signal.signalContainers.Count > 0)
            {
                if (signal.signalContainers[0] == null)
                {
                    signal.signalContainers.RemoveAt(0);
                }
                else
                {
                    signal.signalContainers[0].RemoveSignal(signal);
                }
            }
        }
    }

    [Serializable]
    public class Signal : ISignal, IDataContainer
    {
        public Signal()
        {

        }

        public Signal(string signalType)
        {
            _signalType = signalType;
        }

        [SerializeField]
        [Preview(50)]
        private Sprite _signalSprite;

        [SerializeField]
        private bool _inverseSignalTimer;

        /// <summary>
        /// Plain signals are shown by default, while a Skill's flag defaults to false.
        /// </summary>
        [SerializeField]
        private bool _displaySignal = true;

        [SerializeField]
        private string _signalType = string.Empty;

        [SerializeField]
        [Localization]
        private string _signalText = string.Empty;

        private List<Signals> mSignals = new List<Signals>();

        public virtual bool displaySignal
        {
            get
            {
                return _displaySignal;
            }
        }

        public string signalType
        {
            get
            {
                return _signalType;
            }
        }
        
        public virtual string signalText
        {
            get
            {
                return _signalText;
            }
            set
            {
                this.CheckUpdateData("signalText", ref _signalText, value);
            }
        }

        public virtual Sprite signalSprite
        {
            get
            {
                return _signalSprite;
            }
            set
            {
                this.CheckUpdateData("signalSprite", ref _signalSprite, value);
            }
        }

        [DataObservable]
        public virtual Timer signalTimer
        {
            get
            {
                // A plain signal has no timer. UISignals can stack such signals by sprite, and
                // Signals.GetSignal never matches them.
                return null;
            }
        }

        public bool inverseSignalTimer
        {
            get
            {
                return _inverseSignalTimer;
            }
        }

        public List<Signals> signalContainers
        {
            get
            {
                return mSignals;
            }
        }

        public virtual void OnClickSignal()
        {
        }
    }
    
    [Serializable]
    public class Signals : IDataContainer
    {
        /// <summary>
        /// Both events fire after the list has changed and pass the collection and the signal.
        /// </summary>
        public EventDelegates2<Signals, ISignal> onAddedSignal = new EventDelegates2<Signals, ISignal>();

        public EventDelegates2<Signals, ISignal> onRemovedSignal = new EventDelegates2<Signals, ISignal>();

        private List<ISignal> mSignalList = new List<ISignal>();

        public List<ISignal> signalList
        {
            get
            {
                return mSignalList;
            }
        }

        private ITemplateInstanceBase mOwner;

        public ITemplateInstanceBase owner
        {
            get
            {
                return mOwner;
            }
            set
            {
                if (mOwner == value)
                {
                    return;
                }

                var oldValue = mOwner;
                mOwner = value;

                ChangedOwner(oldValue);
            }
        }

        protected virtual void OnChangeOwner(ITemplateInstanceBase oldOwner)
        {
        }

        public void AddSignal(ISignal signal)
        {
            // The back-reference is ensured even when the signal is already listed, so both sides
            // stay consistent.
            if (!signal.signalContainers.Contains(this))
            {
                signal.signalContainers.Add(this);
            }

            // A signal that is already present is not added again and raises no event.
            for (int i = 0; i < mSignalList.Count; ++i)
            {
                if (mSignalList[i] == signal)
                {
                    return;
                }
            }

            mSignalList.Add(signal);
            onAddedSignal.Invoke(this, signal);
        }

        public void RemoveSignal(ISignal signal)
        {
            // The back-reference is dropped even when the signal is not in this list. The event
            // fires only when an entry was actually removed.
            signal.signalContainers.Remove(this);

            for (int i = 0; i < mSignalList.Count; ++i)
            {
                if (mSignalList[i] == signal)
                {
                    mSignalList.RemoveAt(i);
                    onRemovedSignal.Invoke(this, signal);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the first signal whose timer name matches exactly, using ordinal comparison.
        /// Signals with no timer or no timer name are skipped, and null is returned when nothing
        /// matches.
        /// </summary>
        public ISignal GetSignal(string timerName)
        {
            for (int i = 0; i < mSignalList.Count; ++i)
            {
                if ( mSignalList[i] != null && 
                    mSignalList[i].signalTimer != null && 
                    mSignalList[i].signalTimer.timerName != null && 
                    mSignalList[i].signalTimer.timerName.Equals(timerName, StringComparison.Ordinal))
                {
                    return mSignalList[i];
                }
            }
            return null;
        }
        
        private void ChangedOwner(ITemplateInstanceBase oldOwner)
        {
            OnChangeOwner(oldOwner);
        }
    }

    [Serializable]
    public class TimerSignal : Signal
    {
        public TimerSignal()
        {
        }

        public TimerSignal(string signalType)
        {
            // The argument becomes the timer name that SetupTimerSignal looks up. The signal type
            // field keeps its empty default.
            _timerName = signalType;
        }

        [SerializeField]
        private string _timerName;

        public virtual string timerName
        {
            get
            {
                return _timerName;
            }
        }

        private Timer mSignalTimer;

        public override Timer signalTimer
        {
            get
            {
                return mSignalTimer;
            }
        }

        [DataObservable]
        public bool isPlaying
        {
            get
            {
                return signalTimer != null && signalTimer.isActive;
            }
        }

        /// <summary>
        /// Finds or creates the named timer and hooks its completion. A timer that is already
        /// running puts the signal into the collection at once, and a paused timer has its pause
        /// state reset. Pair this with ReleaseTimerSignal, which unhooks the handler and removes
        /// the signal from every collection.
        /// </summary>
        public void SetupTimerSignal(Timers timers, Signals signals)
        {
            mSignalTimer = timers.GetTimer(timerName);
            if (mSignalTimer == null)
            {
                mSignalTimer = timers.AddTimer(timerName);
            }

            mSignalTimer.onComplete.Add(OnCompleteTimer);

            if (mSignalTimer.isActive)
            {
                signals.AddSignal(this);
            }

            if (mSignalTimer.isPaused)
            {
                mSignalTimer.ResetPaused();
            }

            this.UpdateData("isPlaying");
        }

        public void ReleaseTimerSignal()
        {
            if (mSignalTimer != null)
            {
                mSignalTimer.onComplete.Remove(OnCompleteTimer);
            }

            this.RemoveFromSignals();
        }

        /// <summary>
        /// Start and end are zeroed after completion, and the signal leaves all its collections.
        /// </summary>
        private void OnCompleteTimer(Timer timer)
        {
            mSignalTimer.startValue = 0;
            mSignalTimer.endValue = 0;
            this.RemoveFromSignals();
            this.UpdateData("isPlaying");
        }
        
        /// <summary>
        /// Requires SetupTimerSignal to have bound the timer first; otherwise it logs an error and
        /// returns.
        /// </summary>
        public void AddSignalTime(float seconds, ISignalsContainer container, bool reset = true)
        {
            if (mSignalTimer == null)
            {
                LogMon.LogError("TimerSignal.AddSignalTime() error : mSignalTimer is not set (" + timerName + ") !!!");
                return;
            }

            if (reset)
            {
                mSignalTimer.Complete();
            }

            // With reset false and the timer still running, the time is added to the start value
            // of the current run.
            if (mSignalTimer.isActive)
            {
                mSignalTimer.AddTime_StartValue(seconds);
            }
            else
            {
                // A fresh countdown runs from seconds down to 0 at one unit per second. For
                // example, seconds = 10 runs for 10 seconds.
                mSignalTimer.startValue = seconds;
                mSignalTimer.endValue = 0;
                mSignalTimer.valuePerSecond = -1;
                mSignalTimer.Play(true);
            }

            // The signal is registered only while its timer runs, which matches how
            // OnCompleteTimer removes it.
            if (mSignalTimer.isActive && container != null && container.signals != null)
            {
                container.signals.AddSignal(this);
            }

            this.UpdateData("isPlaying");
        }
    }

    /// <summary>
    /// One icon that can hold a stack of signals. The first signal in the list is the one
    /// displayed, and signalCount gives the stack size.
    /// </summary>
    public class UISignal : DataContainer
    {
        public NorneFen.UI.TimerDisplayer timerDisplayer;

        private List<ISignal> mSignalList = new List<ISignal>();

        [DataObservable]
        public ISignal signal
        {
            get
            {
                if (mSignalList.Count == 0)
                {
                    return null;
                }

                return mSignalList[0];
            }
        }

        [DataObservable]
        public int signalCount
        {
            get
            {
                return signalList.Count;
            }
        }

        public List<ISignal> signalList
        {
            get
            {
                return mSignalList;
            }
        }

        /// <summary>
        /// The displayer's original settings are captured once in Awake. RefreshSignal then flips
        /// relative to these values, so repeated refreshes never toggle cumulatively.
        /// </summary>
        private bool mImageDisplayRemain;
        private bool mImageClockwise;

        protected virtual void Awake()
        {
            if (timerDisplayer)
            {
                mImageDisplayRemain = timerDisplayer.displayRemainImage;

                if (timerDisplayer.imageTimer)
                {
                    mImageClockwise = timerDisplayer.imageTimer.fillClockwise;
                }
            }
        }

        protected virtual void OnReturnToCache()
        {
            // Cached icons come back empty, so a reused icon starts without stale signals.
            mSignalList.Clear();
        }

        public void AddSignal(ISignal signal)
        {
            if (signalList.Contains(signal))
            {
                return;
            }

            mSignalList.Add(signal);
            this.UpdateData("signalCount", signalCount);

            // Only the first signal changes what is displayed. Later ones only raise the count.
            if (mSignalList.Count == 1)
            {
                RefreshSignal();
            }
        }

        public void RemoveSignal(ISignal signal)
        {
            bool removed = mSignalList.Remove(signal);

            if (removed)
            {
                this.UpdateData("signalCount", signalCount);
                // Any removal may change the head signal, so refresh. When the list is empty, the
                // displayer is left as it is and observers receive a null signal.
                RefreshSignal();
            }
        }

        public void RefreshSignal()
        {
            if (timerDisplayer && signal != null)
            {
                // An inverse signal flips both settings. For example, if the original remain
                // setting is true, an inverse signal shows false.
                timerDisplayer.displayRemainImage = signal.inverseSignalTimer ? !mImageDisplayRemain : mImageDisplayRemain;

                if (timerDisplayer.imageTimer)
                {
                    timerDisplayer.imageTimer.fillClockwise = signal.inverseSignalTimer ? !mImageClockwise : mImageClockwise;
                }
            }
            
            this.UpdateData("signal", signal);
        }

        public bool HasSignal (ISignal signal)
        {
            return mSignalList.Contains(signal);
        }
        
        public void OnClickSignal()
        {
            if (signal != null)
            {
                signal.OnClickSignal();
            }
        }
    }

    public class UISignals : DataContainer
    {
        public UISignal signalTemplate;

        public List<string> signalTypes = new List<string>();

        public bool stackSameSprite = true;

        private Signals mSignals;

        [DataObservable]
        public Signals signals
        {
            get
            {
                return mSignals;
            }
            set
            {
                var oldValue = mSignals;
                // OnChangeSignals runs only when CheckUpdateData reports a change; the previous
                // collection is passed so it can be unhooked.
                if (this.CheckUpdateData("signals", ref mSignals, value))
                {
                    OnChangeSignals(oldValue);
                }
            }
        }

        protected List<UISignal> signalList = new List<UISignal>();

        protected virtual void Awake()
        {
            if (signalTemplate)
            {
                signalTemplate.gameObject.SetActive(false);
            }
        }

        protected virtual void OnDestroy()
        {
            // Setting signals to null unhooks the events and, through ClearSignals(false),
            // destroys the icons. The second call then only empties the list.
            signals = null;
            ClearSignals(true);
        }

        public void ClearSignals(bool isDestroying)
        {
            for (int i = 0; i < signalList.Count; ++i)
            {
                // Skips icons already destroyed, using Unity's null test.
                if (!signalList[i])
                {
                    continue;
                }

                // With isDestroying true, icons are not destroyed one by one; only the list is
                // emptied.
                if (!isDestroying)
                {
                    UIManager.Destroy(signalList[i].gameObject);
                }
            }
            signalList.Clear();
        }

        public void OnChangeSignals(Signals oldSignals)
        {
            if (oldSignals != null)
            {
                // Unhook the old collection first; otherwise its add and remove events would keep
                // updating this UI.
                oldSignals.onAddedSignal.Remove(OnAddedSignal);
                oldSignals.onRemovedSignal.Remove(OnRemovedSignal);
            }

            ClearSignals(false);

            if (signals == null)
            {
                return;
            }

            signals.onAddedSignal.Add(OnAddedSignal);
            signals.onRemovedSignal.Add(OnRemovedSignal);

            // Without a template, the events stay hooked but no icons are built for the signals
            // already in the collection.
            if (!signalTemplate)
            {
                return;
            }

            for (int i = 0; i < signals.signalList.Count; ++i)
            {
                var signal = signals.signalList[i];
                if (signal == null)
                {
                    continue;
                }

                AddUISignal(signal);
            }
        }

        protected virtual void OnAddedSignal(Signals signals, ISignal signal)
        {
            // Dead icons are pruned during the scan, and i-- keeps the index on the next entry.
            // Only each icon's head signal is compared; a stacked signal falls through to
            // AddUISignal, where UISignal.AddSignal ignores it as a duplicate.
            for (int i = 0; i < signalList.Count; ++i)
            {
                var uiSignal = signalList[i];
                if (!uiSignal)
                {
                    signalList.RemoveAt(i--);
                    continue;
                }

                if (uiSignal.signal == signal)
                {
                    uiSignal.UpdateData();
                    return;
                }
            }

            AddUISignal(signal);
        }

        protected virtual void OnRemovedSignal(Signals signals, ISignal signal)
        {
            for (int i = 0; i < signalList.Count; ++i)
            {
                var uiSignal = signalList[i];
                if (!uiSignal)
                {
                    signalList.RemoveAt(i--);
                    continue;
                }

                // The first icon that holds the signal loses it, and that icon is destroyed once
                // its stack is empty.
                if (uiSignal.HasSignal(signal))
                {
                    uiSignal.RemoveSignal(signal);

                    if (uiSignal.signalCount == 0)
                    {
                        UIManager.Destroy(uiSignal.gameObject);
                        signalList.RemoveAt(i--);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Returns null for hidden signals and for types outside signalTypes; an empty signalTypes
        /// list accepts every type.
        /// </summary>
        private UISignal AddUISignal(ISignal signal)
        {
            if (!signal.displaySignal)
            {
                return null;
            }

            if (signalTypes.Count != 0 && !signalTypes.Contains(signal.signalType))
            {
                return null;
            }

            UISignal uiSignal = null;
            // Only timerless signals stack, and only onto an icon whose head signal is also
            // timerless with the same sprite. For example, two such signals with one sprite share
            // an icon with signalCount 2, while every timed signal gets its own icon.
            if (stackSameSprite && signal.signalTimer == null)
            {
                for (int i = 0; i < signalList.Count; ++i)
                {
                    var sig = signalList[i].signal;
                    if (sig != null && sig.signalSprite == signal.signalSprite && sig.signalTimer == null)
                    {
                        uiSignal = signalList[i];
                        break;
                    }
                }
            }

            if (!uiSignal)
            {
                // A new icon is cloned from the template through the object cache. It must be
                // activated because UISignals deactivates the template in Awake.
                uiSignal = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UISignal>(signalTemplate);
                uiSignal.gameObject.SetActive(true);
            }

            uiSignal.AddSignal(signal);

            // A stacked icon is already listed, so signalList holds each UISignal only once.
            if (!signalList.Contains(uiSignal))
            {
                signalList.Add(uiSignal);
            }
            return uiSignal;
        }
    }
}
