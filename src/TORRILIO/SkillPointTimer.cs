/*
 * Per-frame HP timer used by SkillPoint's over-time effects. Each update adds or subtracts
 * HPPerSecond times the frame time on every affected point container. On completion it returns the
 * shared container to the pool once nothing uses it, then unregisters itself and returns itself to
 * the pool.
 */
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    public class SkillPointTimer:ValueTimer
    {
        public float HPPerSecond;
        public bool isDamage;

        public SkillPointTimer()
        {
        }

        public override void Clear()
        {
            base.Clear();

            // isDamage is not reset here, so callers set it after every Clear.
            HPPerSecond = 0.0f;
        }

        protected override void OnUpdateTimer()
        {
            base.OnUpdateTimer();

            // For example, 30 HP per second over a 0.02 s frame changes HP by 0.6.
            float diffValue = HPPerSecond * Time.deltaTime;

            // 영향을 받는 HP Container에 값 적용
            for (int i = 0; i < valueContainer.affectees.Count; i++)
            {
                // Affectees that are not point containers are skipped.
                PointContainer2 container = valueContainer.affectees[i] as PointContainer2;
                if (container == null)
                    continue;

                if (isDamage)
                    container.HP -= diffValue;
                else
                    container.HP += diffValue;
            }
        }

        protected override void OnComplete()
        {
            base.OnComplete();

            // The container is pooled only when no targets still use it, since area casts share
            // one container across several timers.
            if (valueContainer != null && valueContainer.affectees.Count == 0)
            {
                valueContainer.Reset();
                ObjectPoolManager.Return(valueContainer);
            }

            valueContainer = null;

            if (TimerManager.instance != null)
                TimerManager.instance.RemoveTimer(this);
            
            // Cleared before pooling so a reused timer starts with no rate.
            Clear();
            
            ObjectPoolManager.Return(this);
        }
    }    
}
