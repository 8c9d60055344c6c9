/*
 * Scene component for a building that is built once and then upgraded level by level through
 * timers in its TimerQueue. Build and Upgrade check the flags, create a timer named Build or
 * Upgrade and enqueue it. The structure is registered as the queue's setter, and SetTimer sizes
 * each timer from the times table. OnPlayTimer and OnCompleteTimer flip isBuilding and isUpgrading
 * by timer name and raise upgradeLevel on completion. The ProcessUpgrade coroutine stores the new
 * level only after waiting upgradeDuration; if the actor is loaded, it unloads and reloads it
 * while keeping selection and hover.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.Structure")]
    [NetworkDataContainerBranch("Structure")]
    public class Structure : TemplateAndInstance<Structure>, IBuildable, IUpgradable, ITimerSetter
    {
        private bool mIsBuilding = false;

        /// <summary>
        /// ProcessUpgrade waits this many seconds before storing the level, so upgradeLevel keeps
        /// reading the old value for that long.
        /// </summary>
        public float upgradeDuration; // 업그레이드가 끝난 직후 모델링 로드하는 시간이 있어서 넣었습니다.

        /// <summary>
        /// Starts at 1, so isBuildable, which needs level 0, stays false until the level is set to
        /// 0.
        /// </summary>
        private int mUpgradeLevel = 1;
        // Level waiting in ProcessUpgrade to be stored, or -1 when none is pending.
        private int mPendingUpgradeLevel = -1;
        [SerializeField] private int _maxUpgradeLevel = 1;
        /// <summary>
        /// Index 0 holds the build time; index n holds the time to upgrade from level n.
        /// </summary>
        [SerializeField] private List<float> _upgradeTimes = new List<float>();

        private bool mIsUpgrading = false;
        
        public ActorBase actor;
        
        [NetworkData(DataType.OBJECT, true)]
        [DataObservable]
        public TimerQueue timerQueue = new TimerQueue();
        
        [DataObservable]
        public virtual bool isBuildable { get { return (isBuilding == false && isUpgrading == false && upgradeLevel == 0); } }
        [NetworkData(DataType.BOOLEAN)]
        public virtual bool isBuilding
        {
            get
            {
                return mIsBuilding;
            }
            set
            {
                // Assigning the same value skips the notifications and MakeDirty.
                if (mIsBuilding == value)
                    return;

                mIsBuilding = value;

                // The derived flags have no setters, so observers are told about them here.
                this.UpdateData("isBuilding", isBuilding);
                this.UpdateData("isBuildable", isBuildable);
                this.UpdateData("isUpgradable", isUpgradable);
                this.UpdateData("isBuildingOrUpgrading", isBuildingOrUpgrading);
                this.UpdateData("isCancellable", isCancellable);

                this.MakeDirty();
            }
        }

        [DataFunction]
        public virtual bool Build()
        {
            if (isBuildable == false)
                return false;

            Timer buildTimer = new Timer("Build");
            buildTimer.Setup(this);
            timerQueue.AddTimer(buildTimer);

            return true;
        }

        [NetworkData(DataType.BYTE)]
        public virtual int upgradeLevel
        {
            get
            {
                return mUpgradeLevel;
            }
            set
            {
                if (mUpgradeLevel == value)
                    return;
                
                // StopCoroutine with a string stops only coroutines started by the same string,
                // which is why both calls use the name. A second change during the wait drops the
                // first pending level and restarts the delay.
                StopCoroutine("ProcessUpgrade");
                mPendingUpgradeLevel = value;
                StartCoroutine("ProcessUpgrade", value);

                this.MakeDirty();
            }
        }

        public virtual int maxUpgradeLevel { get { return _maxUpgradeLevel; } }

        public float buildTime { get { return GetUpgradeTime(0); } }
        public float upgradeTime { get { return GetUpgradeTime(upgradeLevel); } }

        [DataObservable]
        public virtual bool isUpgradable { get { return isBuilding == false && isUpgrading == false && upgradeLevel > 0 && upgradeLevel < maxUpgradeLevel; } }
        [NetworkData(DataType.FLAG)]
        public virtual bool isUpgrading
        {
            get
            {
                return mIsUpgrading;
            }
            set
            {
                if (mIsUpgrading == value)
                    return;

                mIsUpgrading = value;

                this.UpdateData("isUpgrading", isUpgrading);
                this.UpdateData("isBuildable", isBuildable);
                this.UpdateData("isUpgradable", isUpgradable);
                this.UpdateData("isBuildingOrUpgrading", isBuildingOrUpgrading);
                this.UpdateData("isCancellable", isCancellable);
                
                this.MakeDirty();
            }
        }

        public virtual float GetUpgradeTime(int level)
        {
            // Out-of-range levels give 0. For example, with times [10, 30, 60] and max 2, level 1
            // gives 30 and level 3 gives 0.
            if (level < 0 || level >= _upgradeTimes.Count || level > maxUpgradeLevel)
                return 0f;

            return _upgradeTimes[level];
        }
        
        [DataFunction]
        public virtual bool Upgrade()
        {
            if (isUpgradable == false)
                return false;
            
            Timer upgradeTimer = new Timer("Upgrade");
            upgradeTimer.Setup(this);
            timerQueue.AddTimer(upgradeTimer);

            return true;
        }

        [DataObservable]
        public virtual string displayName
        {
            get
            {
                // Joins the localized template name, the localized "Lv." text and the level
                // number.
                return LocalizationManager.instance.Get(templateName) + " " + LocalizationManager.instance.Get("Lv.") + upgradeLevel.ToString();
            }
        }
        
        [DataObservable]
        public bool isBuildingOrUpgrading { get { return isBuilding || isUpgrading; } }

        [DataObservable]
        public virtual bool isCancellable { get { return isBuildingOrUpgrading; } }

        public void TestAddTimerTail()
        {
            TestAddTimer(false);
        }
        
        public void TestAddTimerHead()
        {
            TestAddTimer(true);
        }

        /// <summary>
        /// addToHead puts the test timer at the front of the queue instead of the back.
        /// </summary>
        public void TestAddTimer(bool addToHead)
        {
            Timer testTimer = new Timer("Test");
            testTimer.Setup(this);
            
            timerQueue.AddTimer(testTimer, addToHead);
        }

        [EditorButton("TestAddTimerTail", true)]
        public bool testAddTimerTail;
        
        [EditorButton("TestAddTimerHead", true)]
        public bool testAddTimerHead;
        
        /// <summary>
        /// Reads actor directly and throws when actor is null; ProcessUpgrade checks actor first.
        /// </summary>
        public bool isLoaded { get { return actor.isLoaded; } }
        public virtual Transform rootTransform { get { return actor ? actor.rootTransform : transform; } }

        protected virtual void OnLoaded()
        {

        }

        protected virtual void OnUnloaded()
        {

        }
        
        protected virtual void Awake()
        {
            // Registers the setter and the handlers before Update starts driving the queue.
            timerQueue.setter = this;
            timerQueue.onPlayTimer.Add(OnPlayTimer);
            timerQueue.onCompleteTimer.Add(OnCompleteTimer);
        }

        protected virtual void Start()
        {

        }

        protected virtual void Update()
        {
            // Advances the queue's timers once per frame.
            timerQueue.UpdateTime();
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            timerQueue.onPlayTimer.Remove(OnPlayTimer);
            timerQueue.onCompleteTimer.Remove(OnCompleteTimer);
        }

        protected virtual void OnPlayTimer(Timer timer)
        {
            // Matches timers by name; any other name, such as the test timers, changes no flag.
            if (timer.timerName == "Build")
            {
                isBuilding = true;
            }
            else if (timer.timerName == "Upgrade")
            {
                isUpgrading = true;
            }
        }

        protected virtual void OnCompleteTimer(Timer timer)
        {
            if (timer.timerName == "Build")
            {
                isBuilding = false;
                // Counts from the pending level, so two completions inside one upgradeDuration add
                // 2. For example, level 1 plus a build gives pending 2, and an upgrade finishing
                // before the wait ends gives 3.
                upgradeLevel = (mPendingUpgradeLevel >= 0 ? mPendingUpgradeLevel : mUpgradeLevel) + 1;
            }
            else if (timer.timerName == "Upgrade")
            {
                isUpgrading = false;
                upgradeLevel = (mPendingUpgradeLevel >= 0 ? mPendingUpgradeLevel : mUpgradeLevel) + 1;
            }
        }

        public virtual void SetTimer(Timer timer)
        {
            // A Build timer takes index 0 of the table; other names take the time for the current
            // level.
            float upgradeTime = timer.timerName == "Build" ? buildTime : this.upgradeTime;
            timer.endValue = 0;

            if (upgradeTime == 0f)
            {
                timer.startValue = 0;
                timer.valuePerSecond = 1;
            }
            else
            {
            
                // For example, a 30-second time gives -1/30 per second, moving the value from 1 to
                // 0 in 30 seconds.
                timer.startValue = 1;
                timer.valuePerSecond = upgradeTime == 0f ? 0 : -1f / upgradeTime;
            }
        }

        public void Loaded()
        {
            OnLoaded();
        }

        public void Unloaded()
        {
            OnUnloaded();
        }

        protected virtual IEnumerator ProcessUpgrade(int level)
        {
            yield return new WaitForSeconds(upgradeDuration);

            // Selection and hover are read before Unload so they can be put back on the reloaded
            // model.
            bool isLoaded = actor && this.isLoaded;
            bool isSelected = false;
            bool isHover = false;
            if (isLoaded)
            {
                InputObjectBase inputObject = actor.actorRes.GetComponentInChildren<InputObjectBase>();
                isSelected = inputObject.isSelected;
                isHover = inputObject.isHover;
                actor.Unload();
            }


            
            mUpgradeLevel = level;
            // Clearing the pending level makes later completions count from the stored level
            // again.
            mPendingUpgradeLevel = -1;
            
            // Observers see the new level and the derived values only now, after the delay.
            this.UpdateData("upgradeLevel", upgradeLevel);
            this.UpdateData("displayName", displayName);

            this.UpdateData("isBuildable", isBuildable);
            this.UpdateData("isUpgradable", isUpgradable);
            
            if (isLoaded)
            {
                // Waits for the reload before restoring input state on the new InputObjectBase.
                yield return actor.LoadAsync();

                InputObjectBase inputObject = actor.actorRes.GetComponentInChildren<InputObjectBase>();
                inputObject.isHover = isHover;
                inputObject.isSelected = isSelected;
            }
        }
        
        [DataFunction]
        public virtual void Cancel()
        {
            if (isCancellable == false)
                return;
                
            // Flags drop before the queue is cleared. The level is untouched, and a ProcessUpgrade
            // already waiting still runs.
            isBuilding = false;
            isUpgrading = false;

            timerQueue.ClearTimers();
        }

        [DataFunction]
        public void FinishNow()
        {
            // Completes only the head timer; timers queued behind it stay.
            if (timerQueue.topTimer != null)
                timerQueue.topTimer.Complete();
        }

    }
}
