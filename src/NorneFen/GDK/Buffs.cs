/*
 * Holds the buffs applied to one owner and keeps every side in step when a buff is added or
 * removed. AddBuff rejects duplicates and same-tag buffs, then records the buff and registers this
 * container on it through _AddedBuff. It then raises onAddedBuff and, when the owner is an
 * IBuffsContainer, shows a signal and notifies the owner. Finally it starts the buff's timer with
 * a completion handler that removes the buff. RemoveBuff reverses these steps, and timer lookups
 * search the owner's timers before the buffs' timers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.GDK
{
    [Serializable]
    public class Buffs : IDataContainer, ITimerContainer
    {
        List<IBuff> mBuffList = new List<IBuff>();
        public List<IBuff> buffList
        {
            get { return mBuffList; }
        }
        ITemplateInstanceBase mOwner;
        public ITemplateInstanceBase owner
        {
            get { return mOwner; }
            set
            {
                var oldOwner = mOwner;
                // The old owner is kept for the change hook; assigning the same owner does
                // nothing.
                if (mOwner == value)
                {
                    return;
                }

                mOwner = value;
                ChangedOwner(oldOwner);
            }
        }
        /// <summary>
        /// Null when there is no owner or the owner is not an IBuffsContainer. AddBuff and
        /// RemoveBuff then skip signals and owner callbacks.
        /// </summary>
        public IBuffsContainer container
        {
            get { return owner as IBuffsContainer; }
        }
        bool ITimerContainer.timerValid
        {
            get
            {
                // The timers count as valid only while an owner is set and not loading data.
                return owner != null && !owner.IsLoadingData();
            }
        }
        public virtual void OnPlayTimer(Timer timer)
        {
        }
        /// <summary>
        /// IBuffsContainer 컨테이너만 버프를 추가할 경우 버프가 사라지지 않음으로 Timer 완료 시, 해당 IBuff를 찾아 RemoveBuff()를 수행한다.
        /// </summary>
        public virtual void OnCompleteTimer(Timer timer)
        {
            // Removes only the first buff whose timer matches; the break stops the loop once the
            // list has shrunk.
            for (int i = 0; i < buffList.Count; ++i)
            {
                if (buffList[i] != null && buffList[i].buffTimer == timer)
                {
                    RemoveBuff(buffList[i]);
                    break;
                }
            }
        }

        public Timer GetTimer(string timerName)
        {
            // Owner timers take precedence over buff timers that have the same name.
            var timersContainer = owner as ITimersContainer;
            if (timersContainer != null && timersContainer.timers != null)
            {
                foreach (var timer in timersContainer.timers.allTimers)
                {
                    if (timer != null && timer.timerName.EqualsOrdinal(timerName))
                    {
                        return timer;
                    }
                }
            }

            foreach (var buff in buffList)
            {
                if (buff != null && buff.buffTimer != null && buff.buffTimer.timerName.EqualsOrdinal(timerName))
                {
                    return buff.buffTimer;
                }
            }
            return null;
        }

        public EventDelegates2<Buffs, IBuff> onAddedBuff = new EventDelegates2<Buffs, IBuff>();
        public EventDelegates2<Buffs, IBuff> onRemovedBuff = new EventDelegates2<Buffs, IBuff>();

        protected virtual void OnChangeOwner(ITemplateInstanceBase oldOwner)
        {
        }
        public IBuff FindExclusiveBuff(string exclusiveTag)
        {
            // Null or empty tags never match, so untagged buffs are never treated as exclusive.
            if (string.IsNullOrEmpty(exclusiveTag))
            {
                return null;
            }
            for (int i = 0; i < mBuffList.Count; ++i)
            {
                if (mBuffList[i] != null && mBuffList[i].exclusiveBuffTag == exclusiveTag)
                {
                    return mBuffList[i];
                }
            }
            return null;
        }
        public bool AddBuff(IBuff buff)
        {
            // Rejects the same instance and any held buff that shares a non-empty exclusive tag;
            // null slots are skipped.
            for (int i = 0; i < mBuffList.Count; ++i)
            {
                if (mBuffList[i] == null) { continue; }
                if (mBuffList[i] == buff) { return false; }
                if (!string.IsNullOrEmpty(buff.exclusiveBuffTag) && mBuffList[i].exclusiveBuffTag == buff.exclusiveBuffTag)
                {
                    return false;
                }
            }
            // The buff joins the list before _AddedBuff, so handlers triggered from there already
            // see it as a member.
            mBuffList.Add(buff);
            buff._AddedBuff(this);
            onAddedBuff.Invoke(this, buff);

            var container = this.container;
            if (container != null)
            {
                var signalsContainer = container as ISignalsContainer;
                if (signalsContainer != null && signalsContainer.signals != null && buff.displaySignal)
                {
                    signalsContainer.signals.AddSignal(buff);
                }
                container.OnAddedBuff(buff);
            }

            if (buff.buffTimer != null)
            {
                // RemoveBuff later removes a new delegate for the same method and target, which
                // compares equal in .NET.
                buff.buffTimer.onComplete.Add(new System.Action<Timer>(this.OnCompleteBuff));
                buff.buffTimer.Play(true);
            }
            return true;
        }
        public void RemoveBuff(IBuff buff)
        {
            for (int i = 0; i < mBuffList.Count; ++i)
            {
                if (mBuffList[i] == buff)
                {
                    // Only the first matching entry is removed, and a buff that is not in the list
                    // is ignored.
                    mBuffList.RemoveAt(i);
                    buff._RemovedBuff(this);
                    onRemovedBuff.Invoke(this, buff);

                    var container = this.container;
                    if (container != null)
                    {
                        var signalsContainer = container as ISignalsContainer;
                        if (signalsContainer != null && signalsContainer.signals != null && buff.displaySignal)
                        {
                            signalsContainer.signals.RemoveSignal(buff);
                        }
                        container.OnRemovedBuff(buff);
                    }
                    if (buff.buffTimer != null)
                    {
                        buff.buffTimer.onComplete.Remove(new System.Action<Timer>(this.OnCompleteBuff));
                        buff.buffTimer.isActive = false;
                    }
                    return;
                }
            }
        }
        public void ClearBuffs()
        {
            // Non-null buffs are copied into a pooled list first, because RemoveFromBuffs changes
            // mBuffList and a foreach over a changing List throws. Each buff is removed from all
            // of its containers, not only from this one.
            var removeBuffs = ObjectPoolManager.NewList<IBuff>();
            foreach (var buff in mBuffList)
            {
                if (buff != null)
                {
                    removeBuffs.Add(buff);
                }
            }
            foreach (var removeBuff in removeBuffs)
            {
                removeBuff.RemoveFromBuffs();
            }
            ObjectPoolManager.ReturnList(removeBuffs);
        }
        /// <summary>
        /// This is the handler that AddBuff subscribes to each buff timer, and it searches the same
        /// way as OnCompleteTimer.
        /// </summary>
        protected virtual void OnCompleteBuff(Timer timer)
        {
            for (int i = 0; i < mBuffList.Count; ++i)
            {
                if (mBuffList[i] != null && mBuffList[i].buffTimer == timer)
                {
                    RemoveBuff(mBuffList[i]);
                    return;
                }
            }
            return;
        }
        #region Notification
        void ChangedOwner(ITemplateInstanceBase oldOwner)
        {
            OnChangeOwner(oldOwner);
        }
        #endregion
    }
}
