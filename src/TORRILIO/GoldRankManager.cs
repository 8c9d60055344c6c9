/*
 * Tracks the gold ranking contest for D.selfCharacter: three GoldRank instances (Hunting, PK,
 * Hunting_PK), the contest scene, the competitor list and the player's rank, and it pays out rank
 * rewards. RefreshRank sends a GoldRankResultRequest, and OnResponseResult sets the scene and
 * passes the competitor map to RefreshCompetitors, which sorts by gold and sets myRank. Property
 * setters and the periodic Update call UpdateAllData, which rebuilds hasReward, hasRankScene and
 * isPlaying and publishes them through UpdateData. Rewards are looked up in rewardsList by scene
 * and rank, multiplied by the current contest's rewardScale, and granted by ReceiveReward, which
 * then clears the character's contest ids.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.Util;
using UnityEngine;

namespace TORRILIO
{
    /// <summary>
    /// A singleton through ManagerBase; StartGoldRank, RefreshCompetitors and ReceiveReward forward
    /// to instance when they are called on another object.
    /// </summary>
    public class GoldRankManager : ManagerBase<GoldRankManager>
    {
        /// <summary>
        /// Reward groups are checked in list order, and GetReward and GetRewards stop at the first
        /// match, so the order decides precedence when groups share a scene.
        /// </summary>
        [AdvancedList] public List<Rewards> rewardsList = new List<Rewards>();
        /// <summary>
        /// Localization key of the popup shown when RewardItems returns null in ReceiveReward.
        /// </summary>
        [Localization] public string messageRewardFailure = "Popup/Message/GetItem/ErrorNoSlot";

        [Serializable]
        public class Reward
        {
            /// <summary>
            /// Upper bound of the rank bracket this entry covers; see Rewards.GetReward.
            /// </summary>
            public int rank;
            public ItemRefererList itemList = new ItemRefererList();
        }

        [Serializable]
        public class Rewards
        {
            [AdvancedList] public List<Scene> sceneList = new List<Scene>();
            [AdvancedList] public List<Reward> rewardList = new List<Reward>();

            /// <summary>
            /// Returns the items of the first entry whose rank is at least the requested rank, but
            /// only if sceneId matches a set entry of sceneList; a rank of 0 or less, an unlisted
            /// scene, or a rank above every entry gives null. rewardList must therefore be in
            /// ascending rank order: with ranks 1, 3 and 10, rank 2 gets the rank-3 entry and rank
            /// 11 gets nothing.
            /// </summary>
            public ItemRefererList GetReward(Guid sceneId, int rank)
            {
                if (rank <= 0)
                {
                    return null;
                }

                var existScene = false;
                for (var i = 0; i < sceneList.Count; i++)
                {
                    // Entries that test false (unset) are skipped rather than matched.
                    if (!sceneList[i] || sceneList[i].templateId != sceneId)
                    {
                        continue;
                    }

                    existScene = true;
                    break;
                }

                if (existScene)
                {
                    for (var i = 0; i < rewardList.Count; i++)
                    {
                        if (rewardList[i].rank >= rank)
                        {
                            return rewardList[i].itemList;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// One row of the competitor list, built from one entry of the server's string map.
        /// </summary>
        public struct RankItem : IDataContainer
        {
            public Guid characterId;
            [DataObservable] public string characterName;
            [DataObservable] public string characterLevel;
            [DataObservable] public string goldString;
            [DataObservable] public ulong gold;
            [DataObservable] public string pictureUrl;

            /// <summary>
            /// new Guid throws on a malformed key. A key missing from info leaves the matching
            /// string null, and gold text that does not parse leaves gold at 0.
            /// </summary>
            public RankItem(string guid, Dictionary<string, string> info)
            {
                characterId = new Guid(guid);
                info.TryGetValue("name", out characterName);
                info.TryGetValue("level", out characterLevel);
                info.TryGetValue("gold", out goldString);
                ulong.TryParse(goldString, out gold);
                info.TryGetValue("picture", out pictureUrl);
            }

            /// <summary>
            /// True when this row's characterId equals D.selfCharacter's instanceId.
            /// </summary>
            [DataObservable]
            public bool isSelfRank => D.selfCharacter && D.selfCharacter.instanceId == characterId;
        }

        /// <summary>
        /// Static, so its listeners are shared; RefreshRank without force does nothing while it has
        /// no listeners.
        /// </summary>
        public static EventDelegates0 onRefreshRanks = new EventDelegates0();

        [DataObservable] public GoldRank goldRankHunting;
        [DataObservable] public GoldRank goldRankPK;
        [DataObservable] public GoldRank goldRankHuntingPK;
        [DataObservable] public bool hasRankScene;
        bool mIsLoading;
        Scene mScene;
        /// <summary>
        /// Time.unscaledTime of the last successful result, which starts the refreshDelay cooldown.
        /// </summary>
        float mRefreshedTime;

        [DataObservable] public bool hasReward;

        int mMyRank;

        // 최초 진입(Session 시작)시 결과를 받았는지 확인용으로 추가
        bool mNeedRefresh;
        /// <summary>
        /// Set on each successful response and reset when the session ends.
        /// </summary>
        bool mReceivedResult;
        /// <summary>
        /// Scaled seconds since the last periodic rebuild in Update.
        /// </summary>
        float mUpdatedTime;
        /// <summary>
        /// After RefreshCompetitors this is sorted by gold, highest first, and a row's index + 1 is
        /// its rank.
        /// </summary>
        public List<RankItem> rankItemList = new List<RankItem>();

        /// <summary>
        /// Picks the contest to show: the one matching the character's goldRankType whenever a
        /// goldRankId is set, otherwise the first startable one in the order Hunting, PK,
        /// Hunting_PK, and null if none can start.
        /// </summary>
        [DataObservable]
        public GoldRank currentGoldRank
        {
            get
            {
                if (!D.selfCharacter)
                {
                    return null;
                }

                // 내가 설정한 goldRankId는 무조건 표시
                if (D.selfCharacter.goldRankId != Guid.Empty)
                {
                    return GetGoldRank(D.selfCharacter.goldRankType);
                }

                if (goldRankHunting.canStartGoldRank)
                {
                    return goldRankHunting;
                }

                if (goldRankPK.canStartGoldRank)
                {
                    return goldRankPK;
                }

                if (goldRankHuntingPK.canStartGoldRank)
                {
                    return goldRankHuntingPK;
                }

                return null;
            }
        }

        public int rankItemCount => rankItemList.Count;

        // 테스트 지속시간
        [DataObservable] public int durationMinutes = 120;

        /// <summary>
        /// 120 minutes gives 2.0.
        /// </summary>
        [DataObservable] public float durationHours => durationMinutes / 60f;

        [EditorButton("ResetRestartDelay")] public bool resetRestartDelay;
        [EditorButton("CompleteRank", "CompleteRank(Off)", "CompleteRank(On)")]
        public bool completeRank;

        /// <summary>
        /// True if any of the three contests can start; UpdateAllData watches this value turn from
        /// false to true.
        /// </summary>
        [DataObservable]
        public bool canStartGoldRank =>
            goldRankHunting.canStartGoldRank || goldRankPK.canStartGoldRank || goldRankHuntingPK.canStartGoldRank;

        /// <summary>
        /// Hidden while loading, and shown when there is no character or no goldRankId is set.
        /// </summary>
        [DataObservable]
        public bool showDescription
        {
            get
            {
                if (isLoading)
                {
                    return false;
                }

                return !D.selfCharacter || D.selfCharacter.goldRankId == Guid.Empty;
            }
        }

        /// <summary>
        /// Seconds between the periodic UpdateAllData calls in Update.
        /// </summary>
        public float updateTime = 10;
        /// <summary>
        /// Minimum seconds between non-forced rank requests.
        /// </summary>
        public float refreshDelay = 60;

        [DataObservable]
        public bool isLoading
        {
            get { return mIsLoading; }
            set
            {
                // The derived values are rebuilt only when CheckUpdateData returns true; while
                // loading, _UpdateAllData leaves the three ranks cleared and the flags false.
                if (!this.CheckUpdateData(ref mIsLoading, value))
                {
                    return;
                }

                UpdateAllData();
                this.UpdateData();
            }
        }

        [DataObservable]
        public Scene scene
        {
            get { return mScene; }
            set
            {
                // Follows the same pattern as isLoading, so a new scene recomputes hasReward for
                // that scene.
                if (!this.CheckUpdateData(ref mScene, value))
                {
                    return;
                }

                UpdateAllData();
                this.UpdateData();
            }
        }

        /// <summary>
        /// Reaches up to two steps back along prevDifficultScene; IsGoldRankSceneGroup and the
        /// dialog's scene-group slots use all three scenes.
        /// </summary>
        [DataObservable]
        public Scene scene2 => scene ? scene.prevDifficultScene : null;

        [DataObservable]
        public Scene scene3 => scene2 ? scene2.prevDifficultScene : null;

        /// <summary>
        /// Becomes negative once the cooldown is over: refreshed at 100 s with refreshDelay 60, the
        /// value at 130 s is 30.
        /// </summary>
        public float refreshLeftTime => mRefreshedTime + refreshDelay - Time.unscaledTime;

        [DataObservable]
        public string refreshTime
        {
            get
            {
                var t = refreshLeftTime;
                if (t <= 0)
                {
                    return string.Empty;
                }

                // Seconds are turned into milliseconds, so 30.5 s left gives 30500 ms.
                var ts = new TimeSpan(0, 0, 0, 0, (int)(t * 1000f));
                return Generic.ToString(ts);
            }
        }

        /// <summary>
        /// Requires that no request is in flight and that the cooldown has run out.
        /// </summary>
        [DataObservable] public bool refreshable => !isLoading && refreshLeftTime <= 0;

        [DataObservable]
        public int myRank
        {
            get { return mMyRank; }
            set
            {
                // Rebuilding here makes hasReward follow the new rank.
                if (!this.CheckUpdateData(ref mMyRank, value))
                {
                    return;
                }

                UpdateAllData();
                this.UpdateData();
            }
        }

        /// <summary>
        /// Set only by _UpdateAllData from isPlayingGoldRank and cleared at session end;
        /// UpdateAllData reacts when it turns from true to false.
        /// </summary>
        [DataObservable]
        public bool isPlaying { get; private set; }

        [EditorButton("TestReceive")] public bool testReceive;
        public int testRank = 1;

        /// <summary>
        /// Editor check that shows the reward dialog for testRank at the current contest's scale,
        /// without calling RewardItems.
        /// </summary>
        public void TestReceive()
        {
            UpdateAllData();

            if (!scene)
            {
                return;
            }

            // 등급별 보상
            if (!currentGoldRank)
            {
                return;
            }

            var rewardScale = currentGoldRank.rewardScale;

            var rewardItemList = GetReward(scene.templateId, testRank, rewardScale);
            if (rewardItemList == null)
            {
                return;
            }

            UIDlgRewardItem.Play(rewardItemList);
        }

        /// <summary>
        /// Editor helper that sets lastGoldRankStartTime to DateTime.MinValue and republishes.
        /// </summary>
        public void ResetRestartDelay()
        {
            D.selfCharacter.lastGoldRankStartTime = DateTime.MinValue;
            this.UpdateData();
        }

        /// <summary>
        /// Editor toggle. Turning it on forces a request, and while it stays on, each successful
        /// response during play backdates goldRankStartTime in OnResponseResult.
        /// </summary>
        public void CompleteRank()
        {
            completeRank = !completeRank;
            if (completeRank)
            {
                RefreshRank(true);
            }
            this.UpdateData();
        }

        protected virtual void Update()
        {
            // A failed response sets mNeedRefresh, so the request is retried on the next frame,
            // subject to RefreshRank's checks.
            if (mNeedRefresh)
            {
                RefreshRank();
            }
            // Time.deltaTime follows timeScale, unlike the unscaled refresh cooldown.
            mUpdatedTime += Time.deltaTime;
            if (mUpdatedTime >= updateTime)
            {
                mUpdatedTime = 0f;
                UpdateAllData();
                this.UpdateData("canStartGoldRank", canStartGoldRank);
            }
        }

        public bool IsGoldRankSceneGroup(SceneGroup sceneGroup)
        {
            return (scene && scene.sceneGroup == sceneGroup) ||
                   (scene2 && scene2.sceneGroup == sceneGroup) ||
                   (scene3 && scene3.sceneGroup == sceneGroup);
        }

        public void UpdateRefresh()
        {
            this.UpdateData("refreshTime", refreshTime);
            this.UpdateData("refreshable", refreshable);
        }

        /// <summary>
        /// Takes a snapshot of canStartGoldRank and isPlaying, rebuilds, and then reacts to
        /// changes. When play ends, the hunting event is committed and everything is republished.
        /// When starting becomes possible, the Help.GoldRank popup event is thrown. Pass update to
        /// republish in any case.
        /// </summary>
        public void UpdateAllData(bool update = false)
        {
            var oldCanStartGoldRank = canStartGoldRank;
            var oldIsPlaying = isPlaying;

            _UpdateAllData();

            if (oldIsPlaying && !isPlaying)
            {
                D.selfCharacter.combatHistory.CommitHuntingEvent();
                update = true;
            }

            if (update)
            {
                this.UpdateData();
            }

            if (!oldCanStartGoldRank && canStartGoldRank)
            {
                EventManager.instance.ThrowPopupEvent<PopupEventHelp>("Help.GoldRank", D.selfCharacter);
            }
        }

        /// <summary>
        /// Clears everything first, so each early return leaves a cleared state; nothing after the
        /// clear runs without a character or while loading.
        /// </summary>
        void _UpdateAllData()
        {
            goldRankHunting.Clear();
            goldRankPK.Clear();
            goldRankHuntingPK.Clear();
            hasReward = false;
            hasRankScene = false;

            if (!D.selfCharacter || isLoading)
            {
                return;
            }

            goldRankHunting._UpdateAllData();
            goldRankPK._UpdateAllData();
            goldRankHuntingPK._UpdateAllData();

            hasRankScene = D.selfCharacter.dungeonLevel > 0;

            isPlaying = D.selfCharacter.isPlayingGoldRank;

            // Written to the field instead of the scene setter, because the setter calls
            // UpdateAllData and would re-enter this method.
            mScene = SceneManager.instance.GetTemplate(D.selfCharacter.goldRankSceneId) as Scene;
            if (!mScene)
            {
                return;
            }

            // No reward is offered while the contest is still running.
            if (D.selfCharacter.isPlayingGoldRank)
            {
                return;
            }

            // Checks at scale 1 only to learn whether any reward exists; the call refills
            // mTempRewardList.
            hasReward = D.selfCharacter.goldRankId != Guid.Empty &&
                        GetReward(scene.templateId, myRank, 1) != null;
        }

        /// <summary>
        /// Returns the first group that lists the current scene's templateId. With no scene, it
        /// returns the first group that has an unset entry in sceneList. Otherwise it returns null.
        /// </summary>
        public Rewards GetRewards()
        {
            for (var i = 0; i < rewardsList.Count; i++)
            {
                for (var j = 0; j < rewardsList[i].sceneList.Count; j++)
                {
                    if (!scene && !rewardsList[i].sceneList[j])
                    {
                        return rewardsList[i];
                    }

                    if (scene && rewardsList[i].sceneList[j] && rewardsList[i].sceneList[j].templateId == scene.templateId)
                    {
                        return rewardsList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first group in rewardsList that yields items and adds those items rewardScale
        /// times into mTempRewardList. Scale 2 lists each item twice, and scale 0 returns an empty
        /// list. A rank of 0 or less, or no matching group, gives null.
        /// </summary>
        public ItemRefererList GetReward(Guid sceneId, int rank, int rewardScale)
        {
            if (rank <= 0)
            {
                return null;
            }

            // The list is shared: each call clears and refills it, so a list returned earlier
            // changes on the next call.
            mTempRewardList.Clear();
            for (var i = 0; i < rewardsList.Count; i++)
            {
                var reward = rewardsList[i].GetReward(sceneId, rank);
                if (reward == null)
                {
                    continue;
                }

                for (var j = 0; j < rewardScale; ++j)
                {
                    mTempRewardList.AddItems(reward);
                }

                return mTempRewardList;
            }

            return null;
        }

        private ItemRefererList mTempRewardList = new ItemRefererList();

        /// <summary>
        /// An out-of-range index gives a default row with an empty Guid, null strings and gold 0.
        /// </summary>
        public RankItem GetRankItem(int index)
        {
            if (index < 0 || index >= rankItemList.Count)
            {
                return default(RankItem);
            }

            return rankItemList[index];
        }

        /// <summary>
        /// Clears the retry flag first, so a call that skips does not repeat every frame. No
        /// request is sent without a contest scene or while one is in flight; unless forced, none
        /// is sent without listeners or before the cooldown ends.
        /// </summary>
        public void RefreshRank(bool force = false)
        {
            mNeedRefresh = false;
            if (D.selfCharacter.goldRankSceneId == Guid.Empty)
            {
                return;
            }
            if (isLoading)
            {
                return;
            }
            if (!force)
            {
                if ((onRefreshRanks.Count == 0 || !refreshable))
                {
                    return;
                }
            }
            // Set before sending, so later calls return early until OnResponseResult clears it.
            isLoading = true;
            GoldRankResultRequest.Send(OnResponseResult);
        }

        // 응답
        private void OnResponseResult(RequestPacket request, ResponsePacket response)
        {
            // Cleared first, so both the failure path and the success path allow a new request.
            isLoading = false;

            // 실패했으면 다시 요청
            if (response.errorCode != NetworkErrorCode.OK)
            {
                // mRefreshedTime stays unchanged, so no new cooldown holds back the retry.
                mNeedRefresh = true;
                return;
            }

            var recvPacket = response.packetData as GoldRankResultResponse;

            mReceivedResult = true;

            // 갱신 일시
            mRefreshedTime = Time.unscaledTime;

            // CompleteRank editor mode moves the start back by durationMinutes + 1 minutes; with
            // 120, that is 121 minutes before now.
            if (completeRank && D.selfCharacter.isPlayingGoldRank)
            {
                D.selfCharacter.goldRankStartTime = Clock.UtcNow.AddMinutes(-durationMinutes - 1);
            }

            // A rewarded contest clears the list and the rank. Otherwise the scene is set before
            // the list, so the myRank setter recomputes hasReward against the new scene.
            if (recvPacket.IsRewarded)
            {
                RefreshCompetitors(null);
                if (SceneManager.instance && D.selfCharacter)
                {
                    scene = SceneManager.instance.GetTemplate(D.selfCharacter.goldRankSceneId) as Scene;
                }
                this.UpdateData();
            }
            else
            {
                if (SceneManager.instance && D.selfCharacter)
                {
                    scene = SceneManager.instance.GetTemplate(D.selfCharacter.goldRankSceneId) as Scene;
                }
                this.UpdateData();

                // 랭킹 갱신
                RefreshCompetitors(recvPacket.CompetitorInfo);
            }
        }

        /// <summary>
        /// GoldRankType.None or any other value gives null.
        /// </summary>
        public GoldRank GetGoldRank(GoldRankType type)
        {
            switch (type)
            {
                case GoldRankType.Hunting:
                    return goldRankHunting;

                case GoldRankType.PK:
                    return goldRankPK;

                case GoldRankType.Hunting_PK:
                    return goldRankHuntingPK;
            }

            return null;
        }

        /// <summary>
        /// Refreshes the state first, refuses with a popup during hot time, and starts only when a
        /// contest can start and one is current; the hunting event is committed before the start.
        /// </summary>
        public void StartGoldRank()
        {
            if (instance != this)
            {
                instance.StartGoldRank();
                return;
            }

            UpdateAllData();

            if (D.selfCharacter.isPlayingHotTime)
            {
                UIManager.instance.AddPopupMessage("Popup/Message/GoldRank/HotTime");
                return;
            }

            if (!canStartGoldRank || !currentGoldRank)
            {
                return;
            }

            D.selfCharacter.combatHistory.CommitHuntingEvent();

            currentGoldRank.StartGoldRank();
        }

        /// <summary>
        /// A null map clears the list and sets myRank to 0. Otherwise each value must be a string
        /// map, and the first value that is not logs an error and stops reading, keeping the rows
        /// read so far. myRank becomes the player's 1-based position, or 0 if absent: golds 900,
        /// 400 and 700 sort to 900, 700, 400, and a player with 400 gets rank 3.
        /// </summary>
        public void RefreshCompetitors(Dictionary<string, object> competitors)
        {
            if (instance != this)
            {
                instance.RefreshCompetitors(competitors);
                return;
            }

            rankItemList.Clear();
            if (competitors == null)
            {
                myRank = 0;
                onRefreshRanks.Invoke();
                return;
            }

            foreach (var item in competitors)
            {
                var info = item.Value as Dictionary<string, string>;
                if (info == null)
                {
                    LogMon.LogError("UIGoldRankList.RefreshCompetitors() error : CompetitorInfo is not valid type !!!", this);
                    break;
                }
                rankItemList.Add(new RankItem(item.Key, info));
            }

            // sort
            rankItemList.Sort(CompareRankItem);
            var newRank = 0;
            for (var i = 0; i < rankItemList.Count; i++)
            {
                if (rankItemList[i].characterId == D.selfCharacter.instanceId)
                {
                    newRank = i + 1;
                }
            }
            myRank = newRank;

            onRefreshRanks.Invoke();
        }

        /// <summary>
        /// Reversed comparison, which gives descending gold.
        /// </summary>
        private int CompareRankItem(RankItem i1, RankItem i2)
        {
            if (i1.gold < i2.gold)
            {
                return 1;
            }
            if (i1.gold > i2.gold)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Unknown types give false.
        /// </summary>
        public bool IsGoldRankDay(GoldRankType goldRankType, DayOfWeek weekDay)
        {
            switch (goldRankType)
            {
                case GoldRankType.Hunting:
                    return goldRankHunting.IsGoldRankDay(weekDay);

                case GoldRankType.PK:
                    return goldRankPK.IsGoldRankDay(weekDay);

                case GoldRankType.Hunting_PK:
                    return goldRankHuntingPK.IsGoldRankDay(weekDay);
            }

            return false;
        }

        // 보상 받기
        public bool ReceiveReward()
        {
            if (instance != this)
            {
                return instance.ReceiveReward();
            }

            UpdateAllData();

            if (!scene)
            {
                return false;
            }

            // 등급별 보상
            if (!currentGoldRank)
            {
                return false;
            }

            var rewardScale = currentGoldRank.rewardScale;

            var rewardItemList = GetReward(scene.templateId, myRank, rewardScale);
            if (rewardItemList == null)
            {
                return false;
            }

            var rankInfo = myRank.ToString();
            D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "GoldRank.ReceiveReward", string.Empty,
                    "GoldRankId", D.selfCharacter.goldRankId.ToString(),
                    "GoldRankType", currentGoldRank.goldRankType.ToString(),
                    "StartLocalTime", D.selfCharacter.goldRankStartTime.ToLocalTime().ToString(),
                    "LastStartLocalTime", D.selfCharacter.lastGoldRankStartTime.ToLocalTime().ToString(),
                    "Rank", rankInfo,
                    "RewardScale", rewardScale.ToString()
                )
                .AddLogValues(scene, "Scene");

            if (D.selfCharacter.itemInventory.RewardItems(rewardItemList,
                item =>
                {
                    var uasset = item as Item;
                    if (uasset.dropAsUnknown)
                    {
                        uasset.isUnknown = true;
                    }
                },
                "GoldRank.Reward",
                string.Empty,
                "Rank", rankInfo
                ) != null)
            {
                UIDlgRewardItem.Play(rewardItemList);

                // Copied before goldRankStartTime is cleared, or the last start would be lost.
                D.selfCharacter.lastGoldRankStartTime = D.selfCharacter.goldRankStartTime;
                D.selfCharacter.goldRankStartTime = DateTime.MinValue;

                // After the update request the local ids are cleared and the list is reset, so
                // hasReward turns false on the next rebuild.
                GoldRankUpdateRequest.Send(null);
                D.selfCharacter.goldRankSceneId = Guid.Empty;
                D.selfCharacter.goldRankId = Guid.Empty;

                RefreshCompetitors(null);
                this.UpdateData();
                return true;
            }

            // RewardItems returned null and nothing was cleared, so the reward can still be
            // claimed later.
            UIManager.instance.AddPopupMessage(LocalizationManager.instance.Get(messageRewardFailure));
            return false;
        }

        /// <summary>
        /// Resets session state through the fields, so no setter triggers UpdateAllData or
        /// notifications.
        /// </summary>
        public override System.Collections.IEnumerator _ProcessRestart_EndSession()
        {
            hasRankScene = false;
            mRefreshedTime = 0f;
            hasReward = false;
            mMyRank = 0;
            isPlaying = false;
            mNeedRefresh = false;
            mReceivedResult = false;
            mUpdatedTime = 0f;

            yield break;
        }

        public override bool hasAdminContent => true;

        // 테스트용 특정 씬에서 시간 설정을 해주고 준비 시간 초기화
        [EditorButton("TestSetNow")] public bool testSetNow;
        [EditorButton("TestSetStartTime")] public bool testSetStartTime;
        [EditorButton("TestNotRewarded")] public bool testNotRewarded;
        public SerializableDateTime testDateTime;

        /// <summary>
        /// Admin panel that lists the character's contest ids and times, myRank, the scene and the
        /// current contest's values.
        /// </summary>
        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            UnityGUI.Label("IsPlaying", D.selfCharacter.isPlayingGoldRank.ToString());
            UnityGUI.Label("Current Id", D.selfCharacter.goldRankId.ToString());
            UnityGUI.Label("Last Id", D.selfCharacter.lastGoldRankId.ToString());
            UnityGUI.Label("Current Start Time", D.selfCharacter.goldRankStartTime.ToLocalTime().ToString());
            UnityGUI.Label("Last Start Time", D.selfCharacter.lastGoldRankStartTime.ToLocalTime().ToString());
            UnityGUI.Label("MyRank", myRank.ToString());
            if (scene)
            {
                UnityGUI.Label("Scene", scene.templateName);
            }

            if (currentGoldRank)
            {
                UnityGUI.Label("-----------------", string.Empty);
                UnityGUI.Label("rewardScale", currentGoldRank.rewardScale.ToString());
                UnityGUI.Label("canStartGoldRank", currentGoldRank.canStartGoldRank.ToString());
                UnityGUI.Label("goldRankLeftTime", currentGoldRank.goldRankLeftTime.ToString());
            }
        }

        public void TestSetNow()
        {
            // Fills the editor date with the current UTC time for TestSetStartTime.
            testDateTime.dateTime = Clock.UtcNow;
        }

        public void TestSetStartTime()
        {
            D.selfCharacter.goldRankStartTime = testDateTime.dateTime;
            D.selfCharacter.lastGoldRankStartTime = testDateTime.dateTime;
        }

        public void TestNotRewarded()
        {
            // Editor setup: a new id, a start time 119 minutes 58 seconds ago when durationMinutes
            // is 120 (two seconds short of the duration), and rank 1.
            D.selfCharacter.goldRankId = Guid.NewGuid();
            D.selfCharacter.goldRankStartTime = Clock.UtcNow.Subtract(new TimeSpan(0, durationMinutes - 1, 58));
            myRank = 1;
        }
    }
}
