/*
 * Runs a login-attendance book that tracks logins and marks which rewards can be claimed. On login
 * it loads saved state and records the current time in a CountStats counter. Two handlers are
 * subscribed to that counter's change lists: one for the count period and one for the reset
 * period. Save writes only the opted-in JSON fields: the counter and the per-reward claimed flags.
 * Loading and resetting set guard flags so that any callbacks arriving during that work are
 * ignored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using NorneFen.Stats;
using UnityEngine;

namespace NorneFen
{
    /// <summary>
    /// OptIn means only members marked JsonProperty, countStats and rewardedList, go into the JSON,
    /// so rewardList is never saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class LoginBookBase<T> : ManagerBase<LoginBookBase<T>>, ILoginBook where T : LoginBookRewardBase
    {
        public const string KEY = "LoginBook";

        // 날짜 체크 타입
        public LoginBookTime countType = LoginBookTime.Day;

        // 날짜 체크 리셋 타입
        public LoginBookTime resetType = LoginBookTime.Month;

        // 연속 출석체크 타입( false는 역대 출석체크)
        public bool continuous;

        // utc 시간 여부
        public bool useUtc;

        [JsonProperty]
        public CountStats countStats = new CountStats();

        // 보상 리스트
        [AdvancedList("", true)]
        public List<T> rewardList = new List<T>();

        /// <summary>
        /// Claimed flags are kept by index, parallel to rewardList, and are persisted only through
        /// JSON.
        /// </summary>
        [NonSerialized, JsonProperty]
        public List<bool> rewardedList = new List<bool>();

        // 출석 카운트
        [DataObservable]
        public int loginCount;

        bool mIsLoading;
        bool mIsResetting;

        public bool isLoading
        {
            get { return mIsLoading; }
        }

        [EditorButton("TestAddCount", "", "", false, 0f, true, true)]
        public bool testAddCount;

        public void TestAddCount()
        {
            // Moves the last count time back one day so the next Count treats the current time as
            // a new day.
            countStats.mLastCountTime = countStats.lastCountTime.AddDays(-1);
            countStats.Count(useUtc ? Clock.UtcNow : Clock.Now);
        }

        public override void OnPostAwake()
        {
            base.OnPostAwake();

            // Linking each reward back to this book comes before any handler can touch the
            // rewards.
            foreach (var reward in rewardList)
            {
                if (reward == null)
                    continue;

                reward.loginBook = this;
            }

            // Handlers are registered before OnLoggedIn runs, so they are already subscribed when
            // its Count call happens.
            RegisterDelegate(countType, continuous, OnChangeCount);
            RegisterDelegate(resetType, false, OnChangeReset);

            if (LoginManager.instance)
            {
                LoginManager.instance.AddLoginDelegate(OnLoggedIn);

                // If login finished before this awake, the login logic is run now.
                if (LoginManager.instance.isLoggedIn)
                    OnLoggedIn(null);
            }
        }

        /// <summary>
        /// The reset handler is always registered as a total counter, never a continuous one. An
        /// unmatched time type registers nothing.
        /// </summary>
        private void RegisterDelegate(LoginBookTime timeType, bool continuous, Action<int> dele)
        {
            switch (timeType)
            {
                case LoginBookTime.Day:
                    if (continuous)
                        countStats.onChangeContDays.Add(dele);
                    else
                        countStats.onChangeTotalDays.Add(dele);
                    break;
                case LoginBookTime.Week:
                    if (continuous)
                        countStats.onChangeContWeeks.Add(dele);
                    else
                        countStats.onChangeTotalWeeks.Add(dele);
                    break;
                case LoginBookTime.Month:
                    if (continuous)
                        countStats.onChangeContMonths.Add(dele);
                    else
                        countStats.onChangeTotalMonths.Add(dele);
                    break;
                case LoginBookTime.Year:
                    if (continuous)
                        countStats.onChangeContYears.Add(dele);
                    else
                        countStats.onChangeTotalYears.Add(dele);
                    break;
                default:
                    break;
            }
        }

        protected virtual void OnDestroy()
        {
            if (LoginManager.instance)
                LoginManager.instance.RemoveLoginDelegate(OnLoggedIn);
        }

        protected virtual void OnChangeCount(int count)
        {
            // Count updates are ignored while a load or reset is in progress.
            if (mIsLoading || mIsResetting)
                return;

            foreach (LoginBookRewardBase reward in rewardList)
            {
                // A reward is claimable only if it is unclaimed and its threshold is reached. For
                // example, at count 5 a reward needing 3 becomes receivable, while one needing 7
                // does not.
                if (reward.rewarded == false && reward.count <= count)
                    reward.receivable = true;
                else
                    reward.receivable = false;
            }

            loginCount = count;
            this.UpdateData("loginCount", loginCount);
            Save();
        }

        protected virtual void OnChangeReset(int count)
        {
            // A reset count of 1 is skipped, so the reset runs only for other reset-period values.
            if (mIsLoading || mIsResetting || count == 1)
                return;

            mIsResetting = true;

            countStats.Reset();

            foreach (LoginBookRewardBase reward in rewardList)
            {
                reward.Reset();
            }

            // The flag is cleared before counting again, so this Count call can reach
            // OnChangeCount.
            mIsResetting = false;

            countStats.Count(useUtc ? Clock.UtcNow : Clock.Now);

        }

        public virtual void OnLoggedIn(LoginUser loginUser)
        {
            Load();

            countStats.Count(useUtc ? Clock.UtcNow : Clock.Now);
        }

        /// <summary>
        /// Returns the first reward whose count matches exactly, or null if none does.
        /// </summary>
        public T GetLoginReward(int count)
        {
            foreach (T reward in rewardList)
            {
                if (reward.count == count)
                    return reward;
            }

            return null;
        }

        // 불러옴
        public void Load()
        {
            DataStorageValue ret = DataStorageManager.instance.LoadString(KEY);
            if (!ret.isValid)
                return;

            var loadedString = (string)ret.dataValue;
            if (loadedString == null)
                return;

            // Suppresses the change handlers while fields are overwritten by deserialization.
            mIsLoading = true;

            JsonDotNetHelper.FromJson(this, loadedString);
            for (int i = 0; i < rewardList.Count; i++)
            {
                // Rewards with no saved flag, for example when the list has grown since the last
                // save, default to unclaimed.
                if (i >= rewardedList.Count)
                {
                    rewardList[i].rewarded = false;
                    continue;
                }

                rewardList[i].rewarded = rewardedList[i];
            }

            mIsLoading = false;
        }

        // 저장
        public void Save()
        {
            string data = JsonDotNetHelper.ToJson(this, null, false);
            // The data is saved privately under KEY, both locally and over the network.
            DataStorageManager.instance.SaveData(KEY, data, DataAccessLevel.Private, DataStorageFlags.Local, DataStorageFlags.Network);
        }


        // 보상 받았는지 저장
        public void SetRewarded(LoginBookRewardBase reward, bool rewarded)
        {
            // Rewards are matched by reference. The flag list is padded with false up to the
            // match. For example, with three rewards, an empty flag list and a match at index 1,
            // two entries are added and then entry 1 is set. If nothing matches, the flag list is
            // padded to the full list length.
            for (int i = 0; i < rewardList.Count; i++)
            {
                if (i >= rewardedList.Count)
                    rewardedList.Add(false);

                if (rewardList[i] == reward)
                {
                    rewardedList[i] = rewarded;
                    break;
                }
            }
        }

        public bool GetRewarded(LoginBookRewardBase reward)
        {
            for (int i = 0; i < rewardList.Count; i++)
            {
                // Padding here lets a lookup also grow rewardedList to the matched index.
                if (i >= rewardedList.Count)
                    rewardedList.Add(false);

                if (rewardList[i] == reward)
                {
                    return rewardedList[i];
                }
            }

            return false;
        }
    }
}
