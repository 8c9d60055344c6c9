/*
 * Tracks a count of charges that refill over time, held as the integer value of the Timer that
 * TimerWrapper binds. The timer climbs by 1/chargeTime per second toward maxChargeCount. Writing
 * chargeCount below the cap restarts an idle timer. Each change goes to onChangeChargeCount, to
 * data observers and to the container's dirty mark.
 */
using System;
using UnityEngine;


namespace NorneFen.GDK
{
    [Serializable]
    public class ChargeTimer : TimerWrapper
    {
        /// <summary>
        /// Raised from OnUpdateValueInt, both when chargeCount is written and when the bound timer
        /// fires onUpdateValueInt.
        /// </summary>
        public EventDelegates1<ChargeTimer> onChangeChargeCount = new EventDelegates1<ChargeTimer>();
        public int maxChargeCount = 5;
        
        [DataObservable]
        public int chargeCount
        {
            get
            {
                // Without a bound timer the count reads 0 and writes are ignored.
                return timer == null ? 0 : timer.updatedValueInt;
            }
            set
            {
                if (timer == null)
                    return;
                
                // Writing the current value returns before any event or dirty mark.
                if (timer.updatedValueInt == value)
                    return;
            
                timer.updatedValueInt = value;
                // Spending a charge below the cap restarts an idle timer so refilling resumes. For
                // example, with a cap of 5, dropping from 5 to 4 plays the stopped timer again.
                if (value < maxChargeCount && timer.isActive == false)
                    timer.Play(false);
                
                OnUpdateValueInt(timer);
                
                // Marks the container's timers dirty with timerDirtyDelay so the container sees
                // the new count.
                if (container != null)
                    container.MakeTimersDirty(timerDirtyDelay);
            }
        }

        /// <summary>
        /// Detaches the handler added in OnChangeTimer from whatever timer is still bound.
        /// </summary>
        ~ChargeTimer()
        {
            if (timer != null)
                timer.onUpdateValueInt.Remove(OnUpdateValueInt);
        }

        protected override void OnCreatedTimer()
        {
            base.OnCreatedTimer();
            // A newly created timer starts full. The handler from OnChangeTimer is already
            // attached here, because TimerWrapper assigns the timer before it calls
            // OnCreatedTimer.
            chargeCount = maxChargeCount;
        }

        [DataObservable]
        public float chargeTime = 60f;

        public override void SetupTimer()
        {
            if (timer == null || timer.isActive)
            {
                if (debug)
                    LogMon.LogWarning("ChargeTimer.SetupTimer() warning : timer (" + (timer == null ? "null" : "inactive") + ") TimerGroup (" + timerGroup + ")");
                return;
            }
            
            if (debug)
                LogMon.Log("ChargeTimer.SetupTimer() : TimerGroup (" + timerGroup + ")");
            
            timer.forceSerialize = true;
            // A chargeTime of 0 gives a rate of 0 instead of infinity. With 60 the rate is 1/60
            // per second: one charge per minute, and 5 charges from empty in 300 seconds.
            timer.valuePerSecond = chargeTime == 0 ? 0 : 1 / chargeTime;
            timer.endValue = maxChargeCount;

            // A full timer is left stopped; the chargeCount setter restarts it later.
            if (chargeCount < maxChargeCount)
                timer.Play();
        }

        protected override void OnChangeTimer(Timer oldTimer)
        {
            base.OnChangeTimer(oldTimer);
            
            if (oldTimer != null)
            {
                // The previous timer stops being force-serialized and stops calling back, so only
                // the bound timer drives this wrapper.
                oldTimer.forceSerialize = false;
                oldTimer.onUpdateValueInt.Remove(OnUpdateValueInt);
            }
            
            if (timer != null)
            {
                // Applies the same cap and rate as SetupTimer, so they hold even when the new
                // timer is already active and SetupTimer returns early.
                timer.forceSerialize = true;
                timer.endValue = maxChargeCount;
                timer.valuePerSecond = chargeTime == 0f ? 0f : 1f / chargeTime;
                timer.onUpdateValueInt.Add(OnUpdateValueInt);
            }
        }

        protected virtual void OnUpdateValueInt(Timer timer)
        {
            if (debug)
                LogMon.Log("ChargeTimer.OnUpdateValueInt() : TimerGroup (" + timerGroup + "), chargeCount (" + chargeCount + ")");
            
            onChangeChargeCount.Invoke(this);
            
            this.UpdateData("chargeCount", chargeCount);
        }
    }
}
