/*
 * Tracks buffs and their membership in Buffs containers. BuffExtension keeps a global registry of
 * active buffs. A buff gets a fresh Guid and joins the static dictionary and list when it is added
 * to its first container, and it leaves them, with its id cleared, when it is removed from its
 * last one. BuffBase is a component buff with a countdown timer, optional FX played on a
 * character's FX slots, and signal display data. AffectsTo attaches a buff after evicting any buff
 * with the same exclusive tag, and Clone makes a pooled copy with a given duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Util;

namespace NorneFen.GDK
{
    public static class BuffExtension
    {
        /// <summary>
        /// Static events and registries shared by the whole process; a buff is active while at
        /// least one container holds it.
        /// </summary>
        public static EventDelegates1<IBuff> onActivatedBuff = new EventDelegates1<IBuff>();
        public static EventDelegates1<IBuff> onDeactivatedBuff = new EventDelegates1<IBuff>();
        public static Dictionary<Guid, IBuff> activeBuffDict = new Dictionary<Guid, IBuff>();
        public static List<IBuff> activeBuffList = new List<IBuff>();
        //function IBuff.RemoveFromBuffs(IBuff buff) / IBuff 연결된 모든 Buffs 오브젝트에 Remove
        public static void RemoveFromBuffs(this IBuff buff)
        {
            // The loop depends on RemoveBuff reaching _RemovedBuff, which drops that container
            // from the buff's list; null entries are dropped here directly.
            while (buff.buffContainers.Count > 0)
            {
                if (buff.buffContainers[0] == null)
                {
                    buff.buffContainers.RemoveAt(0);
                }
                else
                {
                    buff.buffContainers[0].RemoveBuff(buff);
                }
            }
            buff.RemoveFromSignals();
        }
        public static void _AddedBuff(this IBuff buff, Buffs buffs)
        {
            bool activation = false;
            // The first container activates the buff. An id that is already set is logged, but it
            // is still replaced by a new Guid.
            if (buff.buffContainers.Count == 0)
            {
                if (buff.buffId != Guid.Empty)
                {
                    LogMon.LogError("BuffExtension._AddedBuff() error : Buff.buffId is already set !!!");
                }

                buff.buffId = Guid.NewGuid();
                activeBuffDict.Add(buff.buffId, buff);
                activeBuffList.Add(buff);
                activation = true;
            }
            // A container is not added twice, but OnAdded still runs again for it.
            if (!buff.buffContainers.Contains(buffs))
            {
                buff.buffContainers.Add(buffs);
            }
            buff.OnAdded(buffs);
            // Activation fires after OnAdded, so listeners see the buff already set up.
            if (activation) { onActivatedBuff.Invoke(buff); }
        }
        public static void _RemovedBuff(this IBuff buff, Buffs buffs)
        {
            buff.buffContainers.Remove(buffs);
            if (buff.buffContainers.Count == 0)
            {
                if (buff.buffId == Guid.Empty)
                {
                    LogMon.LogError("BuffExtension._RemovedBuff() error : Buff.buffId is already Empty !!!");
                }

                // Deactivation fires while the id is still set, before the registry entries are
                // cleared and the id is reset.
                onDeactivatedBuff.Invoke(buff);
                activeBuffDict.Remove(buff.buffId);
                activeBuffList.Remove(buff);
                buff.buffId = Guid.Empty;
            }
            // OnRemoved runs for every container the buff leaves, and for the last one it runs
            // after deactivation.
            buff.OnRemoved(buffs);
        }
        public static IBuff GetBuff(Guid buffId)
        {
            IBuff buff;
            // Returns null for ids that are unknown or no longer active.
            if (!activeBuffDict.TryGetValue(buffId, out buff))
            {
                return null;
            }
            return buff;
        }
    }
    public abstract class BuffBase : DataContainer, IBuff
    {
        /// <summary>
        /// Buffs that share a non-empty tag cannot coexist in one container.
        /// </summary>
        public string _exclusiveBuffTag;

        public bool inverseTimer;
        /// <summary>
        /// This single timer serves as both the buff timer and the signal timer.
        /// </summary>
        public Timer _buffTimer = new Timer();

        public FX.FXSet fxPrefab;
        FX.FXSet mFxInstance;

        protected BuffBase()
        {
        }
        public Guid buffId { get; set; }

        [SerializeField]
        bool _displaySignal = true;
        public virtual bool displaySignal
        {
            get { return _displaySignal; }
            set { _displaySignal = value; }
        }
        [SerializeField]
        string _signalType = string.Empty;
        public string signalType
        {
            get { return _signalType; }
            set { _signalType = value; }
        }
        [Localization]
        [SerializeField]
        string _signalText = string.Empty;
        public virtual string signalText
        {
            get { return _signalText; }
            set { _signalText = value; }
        }
        [SerializeField]
        Sprite _signalSprite;
        public virtual Sprite signalSprite
        {
            get { return _signalSprite; }
            set { _signalSprite = value; }
        }
        [DataObservable]
        public virtual Timer signalTimer
        {
            get { return _buffTimer; }
        }
        public bool inverseSignalTimer
        {
            get
            {
                return this.inverseTimer;
            }
        }

        List<Signals> mSignals = new List<Signals>();
        public List<Signals> signalContainers
        {
            get { return mSignals; }
        }

        public virtual void OnClickSignal()
        {
        }

        public virtual bool timerValid
        {
            get
            {
                // The timer counts as valid only while the buff sits in at least one container.
                return this.buffContainers.Count > 0;
            }
        }
        public virtual void OnPlayTimer(Timer timer)
        {
        }
        public virtual void OnCompleteTimer(Timer timer)
        {
        }

        /// <summary>
        /// Checks the buff's own timer by ordinal name first, then asks each container in turn; the
        /// first match wins.
        /// </summary>
        public Timer GetTimer(string timerName)
        {
            if (buffTimer != null && buffTimer.timerName.EqualsOrdinal(timerName))
            {
                return buffTimer;
            }

            foreach (var buffContainer in mBuffs)
            {
                if (buffContainer == null)
                {
                    continue;
                }
                var timer = buffContainer.GetTimer(timerName);
                if (timer != null)
                {
                    return timer;
                }
            }
            return null;
        }

        public Timer buffTimer { get { return _buffTimer; } }
        public bool inverseBuffTimer { get { return inverseTimer; } }

        public virtual string exclusiveBuffTag
        {
            get { return _exclusiveBuffTag; }
            set { _exclusiveBuffTag = value; }
        }
        List<Buffs> mBuffs = new List<Buffs>();

        public List<Buffs> buffContainers
        {
            get { return mBuffs; }
        }

        protected virtual void OnDestroy()
        {
            mFxInstance = null;
        }
        protected virtual void OnReturnToCache()
        {
        }
        public bool destroyOnRemoved = true;
        public virtual void OnAdded(Buffs buffs)
        {
            // 캐릭터에 붙을 경우 이펙트를 재생시킨다.
            var character = buffs.container as Character;
            if (character)
            {
                // Reparents the buff under the character, so it follows the character's transform.
                transform.SetParent(character.transform);
                if (fxPrefab
                    && character.actor.actorRes
                    && character.actor.actorRes.fxSlots)
                {
                    mFxInstance = fxPrefab.PlayClone(character.actor.actorRes.fxSlots);
                }
            }
            _buffTimer.container = this;
        }

        public virtual void OnRemoved(Buffs buffs)
        {
            // Runs for each container the buff leaves, so with destroyOnRemoved the object goes to
            // ObjectCacheManager.Destroy on the first removal.
            if (destroyOnRemoved)
            {
                ObjectCacheManager.Destroy(gameObject);
            }
            if (mFxInstance)
            {
                mFxInstance.Stop();
                mFxInstance = null;
            }
        }
        public BuffBase Clone(float duration)
        {
            // For example, Clone(5) gives a timer that runs from 5 down to 0 at -1 per second,
            // which is five seconds.
            var clone = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<BuffBase>(this);
            clone._buffTimer.startValue = duration;
            clone._buffTimer.endValue = 0;
            clone._buffTimer.valuePerSecond = -1;
            return clone;
        }

        public bool AffectsTo(Buffs buffs)
        {
            // Appends a dash and the owner's instance id to the timer name, so Poison with owner
            // id 12 becomes Poison-12; a null owner leaves a trailing dash.
            buffTimer.timerName += "-" + (buffs.owner != null ? buffs.owner.instanceId.ToString() : string.Empty);
            // Any held buff with the same tag is removed first, so the new buff replaces it; an
            // empty tag finds nothing.
            IBuff alreadyExclusiveBuff = buffs.FindExclusiveBuff(this.exclusiveBuffTag);
            if (alreadyExclusiveBuff != null)
            {
                buffs.RemoveBuff(alreadyExclusiveBuff);
            }
            // AddBuff fails for a buff the container already holds. On failure this buff's object
            // is destroyed and false is returned.
            if (!buffs.AddBuff(this))
            {
                if (AppManager.debugMode)
                {
                    LogMon.Log(string.Format("BuffBase.AffectsTo() : AddBuff() failed, Timer({0}), ExclusiveTag({1}) !!!", buffTimer.timerName, exclusiveBuffTag));
                }
                ObjectCacheManager.Destroy(gameObject);
                return false;
            }
            return true;
        }

        public BuffBase AffectsCloneTo(Buffs buffs, float duration)
        {
            var clone = Clone(duration);
            // Returns null when the clone could not be made or could not be added; in the second
            // case AffectsTo has already destroyed it.
            if (!clone)
            {
                return null;
            }
            if (!clone.AffectsTo(buffs))
            {
                return null;
            }
            return clone;
        }
    }
}
