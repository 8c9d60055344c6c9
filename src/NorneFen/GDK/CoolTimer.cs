/*
 * Configures a Timer for a cooldown whose value runs from 1 down to 0 over coolTime seconds.
 * SetupTimer and OnChangeTimer apply the same settings. Both skip when no timer is bound or when
 * it is already active, so a running cooldown keeps its values.
 */
using System;
using UnityEngine;


namespace NorneFen.GDK
{
    [Serializable]
    public class CoolTimer : TimerWrapper
    {
        [SerializeField]
        private float _coolTime;

        [DataObservable]
        public virtual float coolTime
        {
            get { return _coolTime; }
            set { _coolTime = value; }
        }

        public override void SetupTimer()
        {
            if (timer == null || timer.isActive)
                return;
            
            // A coolTime of 0 sets start, end and rate all to 0 instead of dividing by zero.
            if (coolTime == 0f)
            {
                timer.startValue = 0;
                timer.endValue = 0;
                timer.valuePerSecond = 0;
            }
            else
            {
                timer.startValue = 1;
                timer.endValue = 0;
                // For example, coolTime 4 gives -0.25 per second, taking the value from 1 to 0 in
                // 4 seconds.
                timer.valuePerSecond = -1 / coolTime;
            }
        }
        
        protected override void OnChangeTimer(Timer oldTimer)
        {
            base.OnChangeTimer(oldTimer);
            
            if (timer == null || timer.isActive)
                return;
            
            if (coolTime == 0f)
            {
                timer.startValue = 0;
                timer.endValue = 0;
                timer.valuePerSecond = 0;
            }
            else
            {
                timer.startValue = 1;
                timer.endValue = 0;
                timer.valuePerSecond = -1f / coolTime;
            }
        }
    }
}
