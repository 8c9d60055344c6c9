/*
 * Tracks a numeric value that moves from startValue toward endValue at valuePerSecond times
 * timeScale, measured in wall-clock time from Clock.UtcNow rather than frames. The value only
 * advances when UpdateTime is called: it adds the rate times the seconds since updatedUtcTime,
 * moves that stamp to now, and calls Complete once remainTime reaches zero. Play, the isActive
 * setter, SetPaused and the Started/Stopped hooks manage the updatedUtcTime anchor, which is
 * MinValue whenever no time should be counted. Most entry points register the timer with the
 * TimerManager singleton while addedToManager is false, and changes reach observers through
 * UpdateData, onUpdateValueInt, onChangeActive and onComplete.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NorneFen.Util;  // For extensions, Parse.

namespace NorneFen
{
	/// <summary>
	/// With MemberSerialization.OptIn, Json.NET writes only members marked JsonProperty: timeScale,
	/// _isActive, the pause times, the three values, timerName, _updatedUtcTime and updatedValue;
	/// events, container, setter and the live mIsActive flag are not saved and are rebuilt after
	/// load in OnDeserialized.
	/// </summary>
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class Timer : IDataContainer
    {
        //
        // Constant & Static.
        //
		public static EventDelegates1< Timer > onChangeActive = new EventDelegates1< Timer >();
        
        //
        // Variable.
        //
        private bool _debug = false;  // Refer to debug property.

		//
        // Resources
        //
        // Variable.
        private ITimerSetter mSetter = null;
        
        //
        // Serialize variable.
        //
        // Variable.
        [SerializeField]
        private string _timerName = string.Empty;
        
        // Interface.
        public ITimerContainer container = null;
        
        // Timer Variable.
        [JsonProperty]
        public float timeScale = 1f;
        public float dirtyDelay = 0;
        /// <summary>
        /// Wall-clock moment that mUpdatedValue corresponds to; DateTime.MinValue means no anchor,
        /// so the next UpdateTime adds nothing and Started stamps the current time.
        /// </summary>
        private DateTime mUpdatedUtcTime = DateTime.MinValue;
        private double mUpdatedValue = 0;
        
        //
        // Serialize variable.
        //
        [JsonProperty]
        public bool _isActive = false;
        /// <summary>
        /// Live flag read by isActive; _isActive above is its saved copy, and the setter compares
        /// against this one, so after load OnDeserialized still sees a change and runs Started.
        /// </summary>
        private bool mIsActive = false;
        
        /// <summary>
        /// Only stored and copied; isPaused reads resumeTime alone.
        /// </summary>
        [JsonProperty]
        public DateTime pausedTime = DateTime.MinValue;
        /// <summary>
        /// The timer counts as paused while this lies in the future; MinValue never does.
        /// </summary>
        [JsonProperty]
        public DateTime resumeTime = DateTime.MinValue;
        
        [JsonProperty]
        public double startValue = 0;
        [JsonProperty]
        public double endValue = 0;
        /// <summary>
        /// Signed rate; a negative value counts down, which switches updatedValueInt from floor to
        /// ceiling and flips the rounding in remainTimeToInt.
        /// </summary>
        [JsonProperty]
        public double valuePerSecond = 0;

        /// <summary>
        /// Checked before each TimerManager.AddTimer call below; this class only reads it.
        /// </summary>
        [NonSerialized]
        public bool addedToManager = false;
        
        //
        // Event.
        //
        public EventDelegates1< Timer > onComplete = new EventDelegates1< Timer >();
        /// <summary>
        /// Raised only when the integer part given by updatedValueInt changes, from either the
        /// updatedValue setter or UpdateTime.
        /// </summary>
        public EventDelegates1< Timer > onUpdateValueInt = new EventDelegates1< Timer >();
        public EventDelegates1< Timer > onRefresh = new EventDelegates1< Timer >();

        //
        // Constructor.
        //
        public Timer()
        {
        }

        public Timer(string timerName)
        {
            this.timerName = timerName;
        }
	    
        //
        // Property.
        //
        [JsonProperty]
        public string timerName
        {
            // Turns a null name into an empty string so comparisons and log text never see null.
            get { return string.IsNullOrEmpty(_timerName) ? string.Empty : _timerName; }
            set { _timerName = value; }
        }
        
        public bool debug
        {
            get
            {
                if (_debug)
                    return true;
                
                // Besides its own flag, an instance logs when the TimerManager singleton exists
                // and its debugTimer names this timer.
                return ManagerBase< TimerManager >.instance
                    && string.IsNullOrEmpty(ManagerBase< TimerManager >.instance.debugTimer) == false
                    && (timerName == ManagerBase< TimerManager >.instance.debugTimer);
            }
            set
            {
                _debug = value;
            }
        }

        public ITimerSetter setter
        {
            get { return mSetter; }
        }

		/// <summary>
		/// A timer without a container is never valid, so isPlaying is false for it even while
		/// active.
		/// </summary>
		public virtual bool isValid
        {
            get { return container != null && container.timerValid; }
        }

        // For JSON Serialize of Timers Container.
        public virtual bool forceSerialize { get; set; }
        
        public DateTime updatedUtcTime
        {
            get { return mUpdatedUtcTime; }
            set
            {
                if (debug) _Debug.Timer();
                mUpdatedUtcTime = value;
            }
        }
        // For Serialize.
        [JsonProperty]
        public long _updatedUtcTime
        {
            // Stored as the 64-bit DateTime.ToBinary form; on load the ticks are kept, Kind is
            // forced to Utc, and the value goes through the updatedUtcTime setter.
            get { return updatedUtcTime.ToBinary(); }
            set { updatedUtcTime = new DateTime(DateTime.FromBinary(value).Ticks, DateTimeKind.Utc); }
        }
        
        public DateTime updatedLocalTime
        {
            get { return updatedUtcTime.ToLocalTime(); }
        }

        [DataObservable]
        [JsonProperty]
        public double updatedValue
        {
            get { return mUpdatedValue; }
            set
            {
                if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "set_updatedValue" + " : " + timerName + ", " + value + "</color>", null);
                // Equal values return before any notification, so assigning the same value never
                // raises UpdateData or onUpdateValueInt.
                if (mUpdatedValue == value)
                {
                    return;
                }
                
                // The integer part is taken before the change so a crossing, say 2.9 to 3.1, fires
                // onUpdateValueInt once.
                int currentValueInt = updatedValueInt;
                mUpdatedValue = value;
                
                this.UpdateData("updatedValue", updatedValue);
                
                if (updatedValueInt != currentValueInt)
                    onUpdateValueInt.Invoke(this);
            }
        }
        
        // You need call Complete() when the isEnded is true.
        public int updatedValueInt
        {
            // Rounds toward where the count came from: floor when counting up, ceiling when
            // counting down, so 2.3 gives 2 up and 3 down.
            get { return valuePerSecond >= 0 ? Mathf.FloorToInt((float)updatedValue) : Mathf.CeilToInt((float)updatedValue); }
            set
            {
                if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "set_updatedValueInt" + " : " + timerName + ", " + value + "</color>", null);
                // Replaces the integer part and keeps the fraction: counting up from 3.4, setting
                // 7 gives 7.4; counting down from 3.4 (ceiling 4), setting 7 gives 7 - 0.6 = 6.4.
                if (valuePerSecond >= 0)
                    updatedValue = value + (updatedValue - Mathf.FloorToInt((float)updatedValue));
                else
                    updatedValue = value - (Mathf.CeilToInt((float)updatedValue) - updatedValue);
            }
        }

        [DataObservable]
        public DateTime endUtcTime
        {
            get
            {
                if (endValue == updatedValue)
                    return Clock.UtcNow;

                // With no rate or no scale the value never moves, so the end is pushed to
                // DateTime.MaxValue.
                if (valuePerSecond == 0 || timeScale == 0)
                    return DateTime.MaxValue;
                
                // Seconds left are the value gap divided by rate and scale, clamped at zero: end
                // 10, value 4, rate 1, scale 2 gives 3 seconds; a value already past the end gives
                // a negative that clamps to zero.
                double remainTime = Mathf.Max(0, (float)((endValue - updatedValue) / valuePerSecond / timeScale));
                // A running timer is anchored at its last update stamp; a stopped or paused one
                // has its end slide forward with the clock, so its remaining time stays fixed.
                if (isActive && !isPaused && updatedUtcTime != DateTime.MinValue)
					return updatedUtcTime + TimeSpan.FromSeconds(remainTime);
                else
					return Clock.UtcNow + TimeSpan.FromSeconds(remainTime);
			}
		}

		[DataObservable]
        public DateTime endLocalTime { get { return endUtcTime.ToLocalTime(); } }

		[DataObservable]
        public TimeSpan remainTime
        {
            get
            {
                if (Clock.UtcNow >= endUtcTime)
                    return TimeSpan.Zero;

				return endUtcTime - Clock.UtcNow;
            }
        }

		[DataObservable]
        public TimeSpan remainTimeIfStart
        {
			get { 
                if (endValue == updatedValue) {
					return TimeSpan.Zero;
                }
                // Once the end has passed, the full span from startValue to endValue is reported
                // instead, with the fraction carried as milliseconds: start 0, end 90, rate 1.5
                // gives 60 seconds. timeScale is not applied here.
                if (Clock.UtcNow >= endUtcTime) {
					float max = valuePerSecond == 0d ? float.MaxValue : (float)((endValue - startValue) / valuePerSecond);
					return new TimeSpan(0, 0, 0, (int)max, (int)((max - (int)max) * 1000));
                }
				return endUtcTime - Clock.UtcNow;
            }
        }
        
        [DataObservable]
        public TimeSpan remainTimeToInt
        {
            get
            {
                float currentValue = (float)updatedValue;
                // Distance to the next integer in the counting direction: counting up from 3.25 it
                // is 0.75, which at rate 0.5 and scale 1 gives 1500 ms; at an exact integer it is
                // 0.
                float subTime = Mathf.Max(0f, valuePerSecond >= 0 ? (Mathf.CeilToInt(currentValue) - currentValue) : (currentValue - Mathf.FloorToInt(currentValue)));
                
				// A zero rate or scale gives zero milliseconds instead of dividing by zero.
				int subMilliseconds = (valuePerSecond == 0d || timeScale == 0f) ? 0 : (int)(1000f * subTime / System.Math.Abs(valuePerSecond * timeScale));
                return new TimeSpan(0, 0, 0, 0, subMilliseconds);
            }
        }
        
		[DataObservable]
        public double progressRate
        {
            // Share of the start-to-end span covered, for either direction: start 10, end 0, value
            // 4 gives (4-10)/(0-10) = 0.6. A zero span counts as done (1), and an overshoot can
            // leave the 0..1 range.
            get { return startValue == endValue ? 1d : (updatedValue - startValue)/(endValue - startValue); }
        }
        
		[DataObservable]
        public double remainRate
        {
            get { return 1d - progressRate; }
        }
        
        /// <summary>
        /// For a stopped or paused timer endUtcTime is now plus the remaining gap, so it counts as
        /// ended only when that gap is zero.
        /// </summary>
        [DataObservable]
        public bool isEnded { get { return endValue == updatedValue || endUtcTime <= Clock.UtcNow; } }

        public bool isActive
        {
            get { return mIsActive; }
            set
            {
                if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "set_isActive" + ": " + timerName + ", " + value + "</color>", null);
                
                // Registration with TimerManager happens even when the value is unchanged.
                if (addedToManager == false)
                    ManagerBase< TimerManager >.instance.AddTimer(this);
                
				// Unchanged values stop here, so Started/Stopped and onChangeActive fire only on a
				// real transition.
				if (mIsActive == value) {
					return;
				}
				
                // Both flags are set before the hooks run, so Started, Stopped and listeners
                // already see the new state.
                _isActive = value;
                mIsActive = value;
                
				if (isActive)
					Started();
                else
					Stopped();
				
				// Static event shared by every timer; listeners must check which timer changed.
				onChangeActive.Invoke(this);
            }
        }
        
        public bool isPaused
        {
            // A pause ends by itself once resumeTime passes; nothing has to be called.
            get { return resumeTime > Clock.UtcNow; }
        }

        public bool isPlaying
        {
            get { return isActive && isValid; }
        }

		//
		// Event.
		//
		protected virtual void OnComplete()
		{
		}
		
		protected virtual void OnUpdateTimer()
		{
		}
		
        //
		// Overridable.
		//
		public override string ToString()
		{
            return timerName
                + " : "
                + progressRate
                + " / Value(" + updatedValue + ") / " + startValue + " -> " + endValue + " / VPS(" + valuePerSecond + ")"
                + (isActive ? " / isActive" : string.Empty)
                + (isPaused ? " / isPaused" : string.Empty)
                + string.Empty
                ;
		}

		public string ToDetailString()
		{
            return timerName + " : "
                + "Value(" + updatedValue + ") / " + startValue + " -> " + endValue + " / UT(" + updatedUtcTime + ")"
                + (isActive ? " / isActive" : string.Empty)
                + (isPaused ? " / isPaused" : string.Empty)
                + string.Empty
                ;
		}

        //
        // Method.
        //
        // It will occur error when the mUpdatedUtcTime and updatedValue is not setup
        //  before play the timer.
        // Please setup them before call the Timer.Play().
        public void SetupFrom(Timer source)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "SetupFrom" + "() : timer(" + timerName + ") from timer(" + (source != null ? source.timerName : "null") + ")" + "</color>", null);
            
            if (source == null)
                return;
            
            this.timeScale = source.timeScale;
            
            // The stamp is copied before isActive is set, so if that starts this timer Started
            // keeps the source's anchor instead of stamping now; if it stops it, Stopped clears
            // the stamp.
            this.updatedUtcTime = source.updatedUtcTime;
            this.updatedValue = source.mUpdatedValue;
            
            this.startValue = source.startValue;
            this.endValue = source.endValue;
            this.valuePerSecond = source.valuePerSecond;
            
            // Uses the source's saved flag through the setter, so Started or Stopped, UpdateData
            // and onChangeActive may fire before the pause times below are copied.
            this.isActive = source._isActive;
            
            this.pausedTime = source.pausedTime;
            this.resumeTime = source.resumeTime;
        }
        
        public void Setup()
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Setup" + "() : " + timerName + "</color>", null);
            // Passing null also drops any setter stored earlier.
            Setup(null);
        }
        
        public void Setup(ITimerSetter setter)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Setup(Setter)" + " : " + timerName + "</color>", null);

            if (addedToManager == false)
                ManagerBase< TimerManager >.instance.AddTimer(this);

            mSetter = setter;
            // The setter is stored for Play to reuse and is given this timer before the reset
            // below, so the reset uses startValue as it stands after SetTimer.
            if (setter != null)
                setter.SetTimer(this);
            
            updatedValue = startValue;
            updatedUtcTime = DateTime.MinValue;
        }

        public void Play(bool setup = true)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Setup(Setter)" + " : " + timerName + "</color>", null);
            
			// An active timer is left untouched; Play does not restart it.
			if (isActive == true)
                return;
            
			// With setup the stored setter is reapplied and the value returns to startValue; with
			// setup false the current value is kept and only the stamp is cleared.
			if (setup)
            	Setup(mSetter);
            
            // Clearing the stamp before activation makes Started anchor at now, so time since an
            // old stamp is not added.
            updatedUtcTime = DateTime.MinValue; // to remove dirty timer.
            isActive = true;
        }
        
        public void Pause(TimeSpan duration)
        {
            SetPaused(Clock.UtcNow, Clock.UtcNow + duration);
        }
        
        public void ResetPaused()
        {
            // MinValue for both ends any pause at once, and SetPaused then calls Started.
            SetPaused(DateTime.MinValue, DateTime.MinValue);
        }

        public void SetPaused(DateTime pausedTime, DateTime resumeTime)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Pause" + "() : Timer (" + timerName + "), PausedTime (" + pausedTime + "), ResumeTime (" + resumeTime + "</color>", null);

            if (addedToManager == false)
                ManagerBase< TimerManager >.instance.AddTimer(this);

            this.pausedTime = pausedTime;
            this.resumeTime = resumeTime;
            
            // When the new times leave the timer unpaused, Started runs whether or not the timer
            // is active.
            if (isPaused == false)
                Started();
        }
        
        public void AddTime_EndValue(float seconds)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "AddTime_EndValue" + "() : " + timerName + ", " + seconds + "</color>", null);
            
            // Extends the end by the value covered in seconds at the unscaled rate: rate 2 and 30
            // seconds move endValue by 60, in the counting direction for either sign.
            endValue += valuePerSecond * seconds;
        }
        
        public void AddTime_StartValue(float seconds)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "AddTime_StartValue" + "() : " + timerName + ", " + seconds + "</color>", null);
            
            double value = valuePerSecond * seconds;
            
            // Start and current value move back by the same amount, so the gap to endValue grows:
            // start 0, value 40, end 100, rate 1, 10 seconds gives start -10, value 30 and 70 left
            // instead of 60.
            startValue -= value;
            updatedValue -= value;
        }
        
        public void SetRemainTime_EndValue(float seconds)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "SetRemainTime_EndValue" + "() : " + timerName + ", " + seconds + "</color>", null);
            // Sets the whole span measured from startValue, not from the current value, at the
            // unscaled rate.
            endValue = startValue + seconds * valuePerSecond;
        }
        
        public void SetRemainTime_StartValue(float seconds)
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "SetRemainTime_StartValue" + "() : " + timerName + ", " + seconds + "</color>", null);
            // Shifts by the difference between the wanted and current remaining time: with
            // timeScale 1, 45 seconds left and 60 wanted gives AddTime_StartValue(15).
            AddTime_StartValue(seconds - (float)remainTime.TotalSeconds);
        }
        
        //
        // Event.
        //
		// Refering are playing values. (isActive == true)
		protected virtual void Started()
		{
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Started" + "() : " + timerName + "</color>", null);

			if (addedToManager == false)
            	ManagerBase< TimerManager >.instance.AddTimer(this);

			// Only an unset stamp is replaced, so a timer restored with its own anchor, by
			// SetupFrom or after load, keeps it and the next UpdateTime adds the time since.
			if (updatedUtcTime == DateTime.MinValue)
				updatedUtcTime = Clock.UtcNow;

			this.UpdateData();
			
			if (container != null)
				container.OnPlayTimer(this);
		}
		
		// Refering are pause values. (isActive == false)
		protected virtual void Stopped()
		{
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Stopped" + "() : " + timerName + "</color>", null);

			// Clearing the stamp leaves the stopped span uncounted: the next UpdateTime adds zero
			// and Started re-anchors at the current time.
			updatedUtcTime = DateTime.MinValue;
			
            this.UpdateData();
        }

        // Serialize.
        //
        [OnDeserializing]
        public void OnDeserializing(StreamingContext _context)
        {
        }

        // Serialize.
		//
        [OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "OnDeserialized" + "() : " + timerName + "</color>", null);
			
            // Replays the loaded _isActive through the setter; mIsActive starts false, so a saved
            // active timer runs Started here and keeps its saved stamp. Any loaded timer that is
            // not ended, paused or active is then switched on too.
            isActive = _isActive;
            
			// refresh old-compatiable.
            if (isEnded == false && isPaused == false && isActive == false)
                isActive = true;
		}

        //
        // Yield.
        //
        public virtual void Clear()
        {
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Complete" + "() : " + timerName + "</color>", null);

            // Fields are reset directly, not through setters, so no UpdateData, onChangeActive or
            // Stopped call happens; only onComplete listeners are dropped, while onUpdateValueInt
            // and onRefresh keep theirs.
            _debug = false;
            mSetter = null;
            container = null;
            forceSerialize = false;
            
            _isActive = false;
            mIsActive = false;
            pausedTime = DateTime.MinValue;
            resumeTime = DateTime.MinValue;
            mUpdatedUtcTime = DateTime.MinValue;
            
            startValue = 0d;
            endValue = 0d;
            valuePerSecond = 0d;
            mUpdatedValue = 0d;
            
			onComplete.Clear();

            // Removal is skipped when the TimerManager singleton is gone.
            if (ManagerBase< TimerManager >.instance)
                ManagerBase< TimerManager >.instance.RemoveTimer(this);
        }

		public void Complete()
		{
            if (debug) LogMon.Log("<color=#ff7f7f>" + "Timer." + "Complete" + "() : " + timerName + "</color>", null);

            // The value snaps to endValue unless it has overshot (progressRate above 1), in which
            // case the overshoot is kept.
            if (progressRate <= 1d)
                updatedValue = endValue;
            // With the value on endValue, endUtcTime returns the current time, so the stamp
            // records the moment of completion.
            this.updatedUtcTime = endUtcTime;
            
            // Flags are cleared directly instead of through isActive, so Stopped does not run and
            // the completion stamp survives; onChangeActive is raised by hand instead.
            _isActive = false;
            mIsActive = false;
            onChangeActive.Invoke(this);
            
            // Order: subclass hook, then the container, then onComplete listeners, then data
            // observers.
            OnComplete();
            
            if (container != null)
                container.OnCompleteTimer(this);
            
            onComplete.Invoke(this);

            this.UpdateData();
        }
     
        public void UpdateTime()
        {
            // While paused the stamp follows the clock, so after resuming the paused span adds
            // nothing to the value.
            if (isPaused == true)
            {
                // for ignore duration time of paused.
                updatedUtcTime = Clock.UtcNow;
                return;
            }
            
            // for not exceeding limit time.
            TimeSpan remainTime = this.remainTime;
            // Completing before any delta is added means the tick that reaches the end adds no
            // further value.
            if (remainTime == TimeSpan.Zero)
            {
                Complete();
                return;
            }
            
			// Update Value.
			float deltaValue = 0;
            DateTime utcNow = Clock.UtcNow;
			// An unset stamp, as after Stopped or Setup, adds nothing this tick; the stamp is set
			// below and the next tick counts from it.
			if (this.updatedUtcTime != DateTime.MinValue)
			{
                TimeSpan elapsedTime = utcNow - updatedUtcTime;
                // Rate 1, scale 2 and 0.5 seconds elapsed give a delta of 1.
                deltaValue = (float)(valuePerSecond * timeScale * elapsedTime.TotalSeconds);
                
				if (debug && elapsedTime > TimeSpan.FromMinutes(1))
					LogMon.Log("<color=#ff7f7f>" + "Timer." + "UpdateTime" + "() : " + timerName + ", now(" + utcNow.ToLocalTime() + "), updatedUtcTime(" + updatedUtcTime.ToLocalTime() + "), elapsedTime(" + elapsedTime + "," + elapsedTime.TotalSeconds + "), deltaValue(" + deltaValue + ")." + "</color>", null);
			}
			else if (debug)
				LogMon.Log("<color=#ff7f7f>" + "Timer." + "UpdateTime" + "() : " + timerName + ", updatedUtcTime is MinValue." + "</color>", null);
			
			this.updatedUtcTime = utcNow;
			
            int currentValueInt = updatedValueInt;
            // Added to the field directly, skipping the setter's UpdateData; only an integer
            // crossing is reported.
            mUpdatedValue += deltaValue;
            
            if (updatedValueInt != currentValueInt)
                onUpdateValueInt.Invoke(this);
            
            OnUpdateTimer();
        }
         
        public void RefreshTimer()
        {
            // TimerDisplayer listens to this to redraw even an inactive timer.
            this.onRefresh.Invoke(this);
        }
    }
}
