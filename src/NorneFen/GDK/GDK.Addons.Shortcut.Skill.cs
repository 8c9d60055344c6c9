/*
 * Skill is a component that can sit in a shortcut slot and also show as a signal icon while its
 * cool time runs. Assigning an owner rebinds the cool timer to that owner as its timers container
 * and moves the completion handler onto the timer that results. ResultSkill starts PlayCoolTime
 * when there is no error. PlayCoolTime runs the timer and adds the skill to the owner's Signals,
 * and OnCompleteTimer removes it when the timer completes. SkillManager resolves a shortcut id to
 * a template or an instance, and it is registered with ShortcutGlobalManager from OnPostAwake
 * until OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.Skill")]
    public class Skill : TemplateAndInstance<Skill>, IShortcutItem, ISignal
    {
        [SerializeField]
        private bool _debug;

        public virtual bool debug
        {
            get
            {
                return _debug;
            }
        }

        public static readonly string SHORTCUT_TYPE = "Skill";

        public string shortcutType
        {
            get
            {
                return SHORTCUT_TYPE;
            }
        }

        public Guid shortcutId
        {
            get
            {
                // An instance reports its own id and a template falls back to its template id, so
                // both kinds can be bound to a slot; SkillManager.GetItem accepts either.
                return instanceId != Guid.Empty ? instanceId : templateId;
            }
        }

        public virtual IShortcutItem finalShortcut
        {
            get 
            {
                return this;
            }
        }
        
        [DataObservable]
        [Localization]
        public string description;
        
        [DataObservable]
        [Preview]
        public Sprite iconSprite;
        
        [DataObservable]
        public UnityEngine.Sprite shortcutIcon
        {
            get
            {
                return iconSprite;
            }
        }

        [DataObservable]
        [Preview]
        public Sprite _signalSprite;

        [DataObservable]
        public string shortcutCount
        {
            get
            {
                // A skill shows no count text in its slot.
                return string.Empty;
            }
        }

        [SerializeField]
        private bool _displaySignal;

        [SerializeField]
        private bool _inverseSignalTimer;

        private ITemplateInstanceBase mOwner;

        /// <summary>
        /// Slots that refer to this skill. Add does not check for duplicates, and Remove drops only
        /// the first equal entry; OnRemovedInstance empties the list.
        /// </summary>
        private List<ShortcutInfo> mShortcutList = new List<ShortcutInfo>();

        public List<ShortcutInfo> shortcutInfoList
        {
            get
            {
                return mShortcutList;
            }
        }

        public void _AddShortcut(ShortcutInfo info)
        {
            mShortcutList.Add(info);
        }

        public void _RemoveShortcut(ShortcutInfo info)
        {
            mShortcutList.Remove(info);
        }

        public void _ClearShortcults()
        {
            mShortcutList.Clear();
        }

        /// <summary>
        /// The clicked slot is ignored: any slot click uses the skill with cool time requested.
        /// </summary>
        public void OnClick(ShortcutInfo info)
        {
            UseSkill(true);
        }

        public ITemplateInstanceBase coolTimerOwner
        {
            get
            {
                return owner;
            }
        }

        public virtual void SetTimer(Timer timer)
        {
        }

        [SerializeField]
        private string _signalType = string.Empty;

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
                return templateName;
            }
        }

        public virtual bool displaySignal
        {
            get
            {
                return _displaySignal;
            }
        }

        public virtual Sprite signalSprite
        {
            get
            {
                // Unity's object-to-bool test also treats a destroyed sprite as absent, so the
                // icon sprite is used in that case too.
                return _signalSprite ? _signalSprite : iconSprite;
            }
        }

        public virtual Timer signalTimer
        {
            get
            {
                // The signal icon tracks the same timer that ChangedOwner hooks. That timer is
                // null-checked there, so readers of this property should check it as well.
                return coolTimer.timer;
            }
        }

        public bool inverseSignalTimer
        {
            get
            {
                return _inverseSignalTimer;
            }
        }

        /// <summary>
        /// Signals collections that currently list this skill. Signals.AddSignal and RemoveSignal
        /// keep this list in step, and RemoveFromSignals empties it.
        /// </summary>
        private List<Signals> mSignals = new List<Signals>();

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

        [SerializeField]
        private bool _isUsable = true;

        [DataObservable]
        public virtual bool isUsable
        {
            get
            {
                // A skill with no owner is never usable, even when the serialized flag is true.
                return _isUsable && owner != null;
            }
        }

        [DataObservable]
        public CoolTimer coolTimer = new CoolTimer();

        [DataObservable]
        public virtual bool passedCoolTime
        {
            get
            {
                // True whenever the cool timer is not running, including before any cool time has
                // been played.
                return !coolTimer.isActive;
            }
        }
        
        public ITemplateInstanceBase owner
        {
            get
            {
                return mOwner;
            }
            set
            {
                // Assigning the same owner again returns here, so the timer handler is not
                // unhooked and re-added.
                if (mOwner == value )
                {
                    return;
                }
                
                var oldValue = mOwner;
                mOwner = value;

                // ChangedOwner reads the new owner, so mOwner must already be updated when it
                // runs.
                ChangedOwner(oldValue);
            }
        }

        private int _maxLevel = 1;

        [DataObservable]
        public virtual int maxLevel
        {
            get
            {
                return _maxLevel;
            }
            set
            {
                this.CheckUpdateData("maxLevel", ref _maxLevel, value);
            }
        }

        /// <summary>
        /// -1 marks a skill that has not been set up or has gone back to the cache. Awake and
        /// InstantiateFromCache set it to 0, so the change events fire with oldLevel -1.
        /// </summary>
        private int mLevel = -1;

        [DataObservable]
        public int level
        {
            get
            {
                return mLevel;
            }
            set
            {
                var oldValue = mLevel;
                
                // When CheckUpdateData reports no change, neither the hook nor the event runs.
                if (!this.CheckUpdateData("level", ref mLevel, value))
                {
                    return;
                }

                // The virtual hook runs before the event subscribers, and both receive the
                // previous level. For example, going from 0 to 2 passes 0.
                OnChangeLevel(oldValue);
                onChangeLevel.Invoke(this, oldValue);
            }
        }

        [DataObservable]
        public virtual float coolTime
        {
            get
            {
                return coolTimer.coolTime;
            }
        }

        public EventDelegates2<Skill, int> onChangeLevel = new EventDelegates2<Skill, int>();

        private bool mIsUsing;

        [DataObservable]
        public virtual bool isUsing
        {
            get
            {
                return mIsUsing;
            }
            set
            {
                if (!this.CheckUpdateData("isUsing", ref mIsUsing, value))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The attribute turns this field into an inspector button that runs SetupComponents.
        /// </summary>
        [EditorButton("SetupComponents", order = 0)]
        public bool setup;

        #region MonoBehaviour Events
        /* MonoBehaviour Events */

        public virtual void SetupComponents()
        {
        }
        
        protected virtual void OnChangeOwner(ITemplateInstanceBase oldOwner)
        {
        }

        protected virtual void OnChangeLevel(int oldLevel)
        {
        }
        
        protected virtual void OnResulSkill(bool playCoolTime, string error)
        {
            
        }

        public virtual void UseSkill(bool playCoolTime)
        {
        }

        protected virtual void Awake()
        {
            level = 0;
        }

        protected virtual void Start()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the owner runs ChangedOwner, which takes OnCompleteTimer off the timer
            // before the component goes away.
            owner = null;
        }

        protected virtual void InstantiateFromCache()
        {
            level = 0;
        }

        protected virtual void OnReturnToCache()
        {
            // Dropping to -1 means the next InstantiateFromCache, which sets 0, counts as a real
            // change and raises the level events again.
            level = -1;
            owner = null;
        }

        protected virtual void Update()
        {
        }

        protected virtual void LateUpdate()
        {
        }

        public override void OnRemovedInstance()
        {
            base.OnRemovedInstance();
            _ClearShortcults();
        }

        #endregion

        #region Event Handlers 
        /* Event Handlers */

        private void ChangedOwner(ITemplateInstanceBase oldOwner)
        {
            // Unhook from the current timer first, because SetupTimer may replace it and the old
            // timer would otherwise still call OnCompleteTimer.
            if (coolTimer.timer != null)
            {
                coolTimer.timer.onComplete.Remove(OnCompleteTimer);
            }

            // An owner that is not an ITimersContainer, or a null owner, leaves the container
            // null.
            coolTimer.container = owner as ITimersContainer;
            coolTimer.SetupTimer();

            if (coolTimer.timer != null)
            {
                coolTimer.timer.onComplete.Add(OnCompleteTimer);
            }
            
            OnChangeOwner(oldOwner);
        }
        #endregion
        
        #region Public Methods

        /// <summary>
        /// coolTime is virtual, so a subclass can supply the duration. Its value is written into
        /// coolTimer before the timer plays; for example, an override that returns 5 sets
        /// coolTimer.coolTime to 5. A zero cool time returns at once, and nothing plays.
        /// </summary>
        public void PlayCoolTime()
        {
            var coolTime = this.coolTime;

            if (coolTime == 0)
            {
                return;
            }

            if (debug)
            {
                coolTimer.timer.debug = true;
            }

            coolTimer.coolTime = coolTime;

            coolTimer.SetupTimer();
            coolTimer.Play(true);
            
            // Only a positive cool time adds the skill as a signal. A negative value still plays
            // the timer but shows no icon.
            if (coolTimer.coolTime > 0)
            {
                // The owner must be an ISignalsContainer with a non-null signals collection.
                // Signals.AddSignal ignores a skill that is already listed.
                var container = owner as ISignalsContainer ;
                if (container != null && container.signals != null)
                {
                    container.signals.AddSignal(this);
                }
            }
        }

        protected virtual void ResultSkill(bool playCoolTime, string error = "")
        {
            // Cool time starts only when the error is null or empty and playCoolTime is true.
            if (string.IsNullOrEmpty(error) && playCoolTime)
            {
                PlayCoolTime();
            }
        }

        /// <summary>
        /// The completed timer argument is not inspected. The skill leaves the signals collection
        /// of whichever object is the owner at that moment.
        /// </summary>
        protected virtual void OnCompleteTimer(Timer timer)
        {
            var container = owner as ISignalsContainer;
            if (container != null && container.signals != null)
            {
                container.signals.RemoveSignal(this);
            }
        }
        #endregion
    }

    [Serializable]
    public class SkillDataSheet : TemplateDataSheet<Skill>
    {
    }

    public class SkillManager : TemplateAndInstanceManager<Skill>, IShortcutManager
    {
        [DataSheet]
        public SkillDataSheet _dataSheet = new SkillDataSheet();
        
        /// <summary>
        /// Hides the base accessor. It returns null if the registered manager is not a
        /// SkillManager.
        /// </summary>
        new static public SkillManager instance
        {
            get
            {
                return TemplateAndInstanceManager<Skill>.instance as SkillManager;
            }
        }

        public string shortcutType
        {
            get
            {
                return Skill.SHORTCUT_TYPE;
            }
        }

        public IShortcutItem GetItem(Guid shortcutId)
        {
            // Templates are looked up first. Only when none matches, tested with Unity's bool
            // conversion, is the same id tried as an instance id.
            var item = GetTemplate(shortcutId);
            if (item)
            {
                return item;
            }

            return GetInstance(shortcutId);
        }

        public override string templateType
        {
            get
            {
                return Skill.SHORTCUT_TYPE;
            }
        }

        public override bool editorDrawLocalized
        {
            get
            {
                return false;
            }
        }

        public override TemplateDataSheet<Skill> dataSheet
        {
            get
            {
                return _dataSheet;
            }
        }

        public override void OnPostAwake()
        {
            base.OnPostAwake();
            // Registration follows the base post-awake setup, so the manager is ready before
            // shortcut lookups reach it.
            ShortcutGlobalManager.AddManager(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ShortcutGlobalManager.RemoveManager(this);
        }
    }
}
