/*
 * Keeps, per character, a record for each dungeon scene holding office upgrade levels and monster
 * kill progress, and turns the current scene's levels into effect values. Records live in
 * upgradeDataDict, keyed by the scene Guid's string form, and GetUpgradeData creates them on
 * demand and also appends them to upgradeDataList. Each change goes through SetDirtyUpgradeData,
 * which stores a MiniJSON snapshot of the record in mSyncDict and marks the container dirty;
 * syncDict exposes those snapshots, and a save that returns OK empties them. OnChangeScene must
 * run after each scene change so that upgradeValue, which GetUpgradeValue reads for the current
 * scene, matches that scene.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.Network;
using UnityEngine;

namespace TORRILIO {
    /// <summary>
    /// 던전 사무실
    /// </summary>
    [NorneFen.NetworkDataContainerBranch("DungeonOffice")]
    public class DungeonOffice : NorneFen.ITemplateInstanceSubData, NorneFen.INetworkDataContainer, NorneFen.Network.INetworkSystemLogger, NorneFen.IDataContainer {
        #region NetworkData

        /// <summary>
        /// Network data ids for this container; UpgradeData is the byte id bound to syncDict below.
        /// </summary>
        public enum NetworkData {
            UpgradeData = 101,
        }

        #endregion

        #region Const

        /// <summary>
        /// 몬스터 킬 100회당 몬스터 포인트 1 증가
        /// </summary>
        public const int MONSTER_KILL_PER_POINT = 100;

        /// <summary>
        /// 포인트 획득 없이 킬만 늘었을 때 저장을 지연하는 시간(초)
        /// </summary>
        public const float BOSSPOINT_DIRTY_DELAY = 60f;

        #endregion

        #region Network Data

        /// <summary>
        /// The getter hands out mSyncDict itself, holding snapshots only of scenes changed since
        /// the last save that returned OK. The setter does not touch mSyncDict; it passes
        /// upgradeDataDict, cast to object, to MiniJSON for deserialization.
        /// </summary>
        [NorneFen.NetworkData((byte)NetworkData.UpgradeData)]
        public Dictionary<string, object> syncDict {
            get {
                return mSyncDict;
            }
            set {
                var upgradeDataDict = (object)(this.upgradeDataDict);
                MiniJSON.Converter.Deserialize(value, ref upgradeDataDict);
            }
        }

        #endregion

        #region Class

        /// <summary>
        /// 현재 씬에 적용된 던전 사무실 업그레이드 수치
        /// </summary>
        public class UpgradeVale : NorneFen.IDataContainer {
            /// <summary>
            /// Effect values indexed by DungeonOfficeFactor's integer value; SetValue grows the
            /// list on demand, and reads past its end return 0.
            /// </summary>
            public List<float> values = new List<float>();

            /// <summary>
            /// 미믹 생성 시간 변경 수치
            /// </summary>
            [NorneFen.DataObservable]
            public float mimicTime {
                get {
                    return GetValue(DungeonOfficeFactor.MimicTime);
                }
            }

            /// <summary>
            /// 보스 포인트 획득량 수치
            /// </summary>
            [NorneFen.DataObservable]
            public float bossPoint {
                get {
                    return GetValue(DungeonOfficeFactor.BossPoint);
                }
            }

            /// <summary>
            /// 몬스터 HP 변경 수치
            /// </summary>
            [NorneFen.DataObservable]
            public float monsterHP {
                get {
                    return GetValue(DungeonOfficeFactor.MonsterHP);
                }
            }

            /// <summary>
            /// 장비 드롭률 상승 수치
            /// </summary>
            [NorneFen.DataObservable]
            public float dropEquipment {
                get {
                    return GetValue(DungeonOfficeFactor.DropEquipment);
                }
            }

            /// <summary>
            /// 장신구 드롭률 상승 수치
            /// </summary>
            [NorneFen.DataObservable]
            public float dropAccessory {
                get {
                    return GetValue(DungeonOfficeFactor.DropAccessory);
                }
            }

            /// <summary>
            /// 골드 등급 상승 수치
            /// </summary>
            [NorneFen.DataObservable]
            public float goldRank {
                get {
                    return GetValue(DungeonOfficeFactor.GoldRank);
                }
            }

            /// <summary>
            /// 핫타임 기간 골드 획득 배율
            /// </summary>
            [NorneFen.DataObservable]
            public float hotTimeGold {
                get {
                    return GetValue(DungeonOfficeFactor.HotTimeGold);
                }
            }

            /// <summary>
            /// 핫타임 기간 스크롤 획득 배율
            /// </summary>
            [NorneFen.DataObservable]
            public float hotTimeScroll {
                get {
                    return GetValue(DungeonOfficeFactor.HotTimeScroll);
                }
            }

            /// <summary>
            /// Rebuilds the values from the record's levels through
            /// DungeonOfficeManager.GetUpgradeValue. Clear runs first, so a null record or a
            /// missing manager leaves every value at 0 instead of keeping the previous scene's
            /// values.
            /// </summary>
            public void Setup(UpgradeData upgradeData, Character character) {
                Clear();
                if (upgradeData == null || !ManagerBase<DungeonOfficeManager>.instance) {
                    return;
                }
                // Covers factor indices 0 through HotTimeScroll inclusive, so every factor is
                // filled only while HotTimeScroll stays the last factor.
                for (int cnt = 0; cnt < (int)DungeonOfficeFactor.HotTimeScroll + 1; cnt++) {
                    var factor = (DungeonOfficeFactor)cnt;
                    SetValue(factor, ManagerBase<DungeonOfficeManager>.instance.GetUpgradeValue(factor, upgradeData.GetLevel(factor)));
                }
                // Only the local player's character touches the scene's spawn scaler, and only
                // when actor, scene and spawn manager are all present.
                if (character && character.isSelfPlayer && character.actor.scene && character.actor.scene.spawnManager) {
                    // Reset comes before the subtraction; without it each scene change would take
                    // monsterHP off MaxHP again on top of the earlier amount.
                    character.actor.scene.spawnManager.monsterPointScaler.Reset();
                    character.actor.scene.spawnManager.monsterPointScaler.valueOp = NorneFen.GDK.ValueOperator.AddMultiplied;
                    character.actor.scene.spawnManager.monsterPointScaler.MaxHP -= monsterHP;
                }
            }

            /// <summary>
            /// Out-of-range indices give 0, so a factor that was never set reads as no effect.
            /// </summary>
            public float GetValue(DungeonOfficeFactor factor) {
                var index = (int)factor;
                if (index >= values.Count) {
                    return 0f;
                }
                return values[index];
            }

            /// <summary>
            /// Pads with zeros up to the index first; with 2 entries, setting factor index 4 adds
            /// three zeros and then writes index 4.
            /// </summary>
            public void SetValue(DungeonOfficeFactor factor, float value) {
                var index = (int)factor;
                while (index >= values.Count) {
                    values.Add(0f);
                }
                values[index] = value;
            }

            /// <summary>
            /// Zeros each entry but keeps the list length.
            /// </summary>
            public void Clear() {
                for (int cnt = 0; cnt < values.Count; cnt++) {
                    values[cnt] = 0f;
                }
            }
        }

        /// <summary>
        /// One scene's persisted state: an upgrade level per factor plus monster kill and point
        /// counters. Under OptIn, Newtonsoft serializes only members marked JsonProperty.
        /// </summary>
        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class UpgradeData : NorneFen.IDataContainer {
            /// <summary>
            /// Scene Guid in string form, the same key GetUpgradeData uses in upgradeDataDict.
            /// </summary>
            public string sceneId;

            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int monsterKill {
                get {
                    return mMonsterKill;
                }
                set {
                    // The two derived values are republished only when CheckUpdateData accepts the
                    // new kill count, since both depend on monsterKill alone.
                    if (this.CheckUpdateData("monsterKill", ref mMonsterKill, value)) {
                        this.UpdateData("displayMonsterPoint", displayMonsterPoint);
                        this.UpdateData("monsterPointRate", monsterPointRate);
                    }
                }
            }
            private int mMonsterKill;

            /// <summary>
            /// 몬스터 포인트용으로 남은 킬
            /// </summary>
            public int monsterPointRemain {
                get {
                    return monsterKill % MONSTER_KILL_PER_POINT;
                }
            }

            /// <summary>
            /// With 250 kills the remainder is 50, so the rate is 0.5 and displayMonsterPoint reads
            /// "50/100".
            /// </summary>
            [NorneFen.DataObservable]
            public float monsterPointRate {
                get {
                    return monsterPointRemain / 100f;
                }
            }

            [NorneFen.DataObservable]
            public string displayMonsterPoint {
                get {
                    // Formats the remainder and the threshold with N0 group separators, giving for
                    // example "50/100".
                    return NorneFen.StringBuilderExtensions.Concat(monsterPointRemain.ToString("N0"), "/", MONSTER_KILL_PER_POINT.ToString("N0"));
                }
            }

            /// <summary>
            /// 몬스터 포인트 킬수 100회당 1씩 상승
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int monsterPoint {
                get {
                    return mMonsterPoint;
                }
                set {
                    // Stored apart from monsterKill and never derived from it here;
                    // AddMonsterKillCount adds the points crossed by each increase in kills.
                    this.CheckUpdateData("monsterPoint", ref mMonsterPoint, value);
                }
            }
            private int mMonsterPoint;

            /// <summary>
            /// 미믹 생성 시간 변경 수치
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int mimicTime {
                // Each level property below is a view onto upgradeLevels at the factor's index, so
                // the JSON level fields and upgradeLevels hold the same numbers.
                get {
                    return GetLevel(DungeonOfficeFactor.MimicTime);
                }
                set {
                    SetLevel(DungeonOfficeFactor.MimicTime, value);
                }
            }

            /// <summary>
            /// 보스 포인트 획득량 수치
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int bossPoint {
                get {
                    return GetLevel(DungeonOfficeFactor.BossPoint);
                }
                set {
                    SetLevel(DungeonOfficeFactor.BossPoint, value);
                }
            }

            /// <summary>
            /// 몬스터 HP 변경 수치
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int monsterHP {
                get {
                    return GetLevel(DungeonOfficeFactor.MonsterHP);
                }
                set {
                    SetLevel(DungeonOfficeFactor.MonsterHP, value);
                }
            }

            /// <summary>
            /// 장비 드롭률 상승 수치
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int dropEquipment {
                get {
                    return GetLevel(DungeonOfficeFactor.DropEquipment);
                }
                set {
                    SetLevel(DungeonOfficeFactor.DropEquipment, value);
                }
            }

            /// <summary>
            /// 장신구 드롭률 상승 수치
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int dropAccessory {
                get {
                    return GetLevel(DungeonOfficeFactor.DropAccessory);
                }
                set {
                    SetLevel(DungeonOfficeFactor.DropAccessory, value);
                }
            }

            /// <summary>
            /// 골드 등급 상승 수치
            /// </summary>
            [NorneFen.DataObservable][NorneFen.JSONData]
            public int goldRank {
                get {
                    return GetLevel(DungeonOfficeFactor.GoldRank);
                }
                set {
                    SetLevel(DungeonOfficeFactor.GoldRank, value);
                }
            }

            /// <summary>
            /// 핫타임 기간 골드 획득 배율
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int hotTimeGold {
                get {
                    return GetLevel(DungeonOfficeFactor.HotTimeGold);
                }
                set {
                    SetLevel(DungeonOfficeFactor.HotTimeGold, value);
                }
            }

            /// <summary>
            /// 핫타임 기간 스크롤 획득 배율
            /// </summary>
            [NorneFen.DataObservable][Newtonsoft.Json.JsonProperty][NorneFen.JSONData]
            public int hotTimeScroll {
                get {
                    return GetLevel(DungeonOfficeFactor.HotTimeScroll);
                }
                set {
                    SetLevel(DungeonOfficeFactor.HotTimeScroll, value);
                }
            }

            /// <summary>
            /// Levels indexed by DungeonOfficeFactor's integer value. The list has no JsonProperty,
            /// so under OptIn Newtonsoft sees levels only through the properties above.
            /// </summary>
            public List<int> upgradeLevels = new List<int>();

            /// <summary>
            /// Factors past the end of the list report level 0.
            /// </summary>
            public int GetLevel(DungeonOfficeFactor factor) {
                var index = (int)factor;
                if (index >= upgradeLevels.Count) {
                    return 0;
                }
                return upgradeLevels[index];
            }

            /// <summary>
            /// Pads with zero levels as needed, so factor indices can be set in any order.
            /// </summary>
            public void SetLevel(DungeonOfficeFactor factor, int level) {
                var index = (int)factor;
                while (index >= upgradeLevels.Count) {
                    upgradeLevels.Add(0);
                }
                upgradeLevels[index] = level;
            }

            /// <summary>
            /// Resets levels only; monsterKill, monsterPoint and sceneId stay.
            /// </summary>
            public void Clear() {
                for (int cnt = 0; cnt < upgradeLevels.Count; cnt++) {
                    upgradeLevels[cnt] = 0;
                }
            }
        }

        #endregion

        #region Variable

        /// <summary>
        /// Serialized by Unity and returned by networkDataStatus.
        /// </summary>
        [UnityEngine.SerializeField] private NorneFen.NetworkDataStatus mNetworkDataStatus = new NorneFen.NetworkDataStatus();
        /// <summary>
        /// Effect values for the scene the character is in, rebuilt by OnChangeScene.
        /// </summary>
        [NorneFen.DataObservable]
        public UpgradeVale upgradeValue = new UpgradeVale();
        /// <summary>
        /// Record of the current scene, or null when the scene has none and cannot get one.
        /// </summary>
        public UpgradeData upgradeData;
        /// <summary>
        /// Same records as upgradeDataDict, in creation order; GetUpgradeData fills both together
        /// and ClearSubData empties both together.
        /// </summary>
        public List<UpgradeData> upgradeDataList = new List<UpgradeData>();
        public Dictionary<string, UpgradeData> upgradeDataDict = new Dictionary<string, UpgradeData>();

        /// <summary>
        /// Pending MiniJSON snapshots keyed by scene id string, one per scene changed since the
        /// last save that returned OK.
        /// </summary>
        private Dictionary<string, object> mSyncDict = new Dictionary<string, object>();

        #endregion

        #region Network

        public void OnPreSend(RequestPacket request) {

        }

        public void OnPostSend(RequestPacket request) {

        }

        public void OnPreReceive(ResponsePacket response) {

        }

        public void OnPostReceive(ResponsePacket response) {

        }

        public void OnRequestDeleteNetworkData(RequestPacket request) {

        }

        public void OnReceiveDeleteNetworkData(ResponsePacket response) {

        }

        /// <summary>
        /// Drops pending snapshots only on an OK response, so after a failed save they stay queued.
        /// </summary>
        public virtual void OnSavedNetworkData(ResponsePacket response) {
            if (response.errorCode == NetworkErrorCode.OK) {
                mSyncDict.Clear();
            }
        }

        /// <summary>
        /// Both this and LoadNetworkData hand the work to TemplateInstanceSubDataExtension, passing
        /// this container.
        /// </summary>
        public bool SaveNetworkData(bool force = false) {
            return NorneFen.TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }

        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses) {
            return NorneFen.TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }

        /// <summary>
        /// Forgets all scene records and pending snapshots; upgradeData and upgradeValue are left
        /// as they are.
        /// </summary>
        public void ClearSubData() {
            upgradeDataDict.Clear();
            upgradeDataList.Clear();
            mSyncDict.Clear();
        }

        /// <summary>
        /// Adds one log value per scene record with the record as JSON. The value is named key plus
        /// "." plus the scene's log name, or plus the raw Guid string when there is no SceneManager
        /// or no Scene template.
        /// </summary>
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key) {
            foreach (var node in upgradeDataDict) {
                // The dictionary key came from Guid.ToString, so new Guid parses it back.
                var scene = SceneManager.instance ? SceneManager.instance.GetTemplate(new Guid(node.Key)) as Scene : null;
                systemLog.AddLogValue(NorneFen.StringBuilderExtensions.Concat(key, ".", scene ? scene.templateNameForLog : node.Key), JsonDotNetHelper.ToJson(node.Value));
            }
        }

        #endregion

        #region ITemplateInstanceSubData

        public Character character { get; set; }
        /// <summary>
        /// The owning character is the template instance, so loginUser and userId follow it.
        /// </summary>
        public NorneFen.ITemplateInstanceBase templateInstance {
            get {
                return character;
            }
        }
        public NorneFen.LoginUser loginUser {
            get {
                return character ? character.loginUser : null;
            }
        }
        public NorneFen.NetworkDataStatus networkDataStatus {
            get {
                return mNetworkDataStatus;
            }
        }
        public bool isLoadingLinkedNetworkData {
            get {
                return false;
            }
        }
        public bool isDestroyedNetworkDataContainer {
            get {
                return this.IsDestroyedSubData();
            }
        }
        public bool ignoreNetworkSave {
            get {
                return false;
            }
        }
        public string subDataName {
            get {
                return "DungeonOffice";
            }
            set { }
        }
        public Guid serverUserId { get; set; }
        /// <summary>
        /// The setter only stores serverUserId; the getter reports the template instance's userId,
        /// or Guid.Empty when there is none.
        /// </summary>
        public Guid userId {
            get {
                return templateInstance == null ? Guid.Empty : templateInstance.userId;
            }
            set {
                serverUserId = value;
            }
        }
        public bool backupWithSystemLog {
            get {
                return true;
            }
        }
        public virtual string debugInfo {
            get {
                return this.DebugInfo();
            }
        }

        #endregion

        #region Logic

        public static NorneFen.EventDelegates2<Guid, UpgradeData> onChangeUpgradeData = new NorneFen.EventDelegates2<Guid, UpgradeData>();

        /// <summary>
        /// Needs character set, since it reads character.actor without a check. Passing add as true
        /// creates a record when the scene's group is available; Setup still runs on a null record,
        /// which zeros every value.
        /// </summary>
        public void OnChangeScene() {
            upgradeData = character.actor.scene ? GetUpgradeData(character.actor.scene.templateId, true) : null;
            upgradeValue.Setup(upgradeData, character);
            if (upgradeData != null) {
                upgradeData.UpdateData();
            }
        }

        /// <summary>
        /// Looks up by sceneId.ToString(). When no record exists, null comes back unless add is
        /// true, the manager exists and IsAvaliableScene accepts the scene; in that case a new
        /// record with sceneId set goes into both upgradeDataDict and upgradeDataList.
        /// </summary>
        public UpgradeData GetUpgradeData(Guid sceneId, bool add = false) {
            string key = sceneId.ToString();
            UpgradeData upgradeData;
            Scene scene = SceneManager.instance.GetTemplate(sceneId) as Scene;
            if (!upgradeDataDict.TryGetValue(key, out upgradeData)) {
                if (!add) {
                    return null;
                }
                if (!ManagerBase<DungeonOfficeManager>.instance || !ManagerBase<DungeonOfficeManager>.instance.IsAvaliableScene(scene)) {
                    return null;
                }
                upgradeData = new UpgradeData();
                upgradeData.sceneId = key;
                upgradeDataDict.Add(key, upgradeData);
                upgradeDataList.Add(upgradeData);
            }
            return upgradeData;
        }

        /// <summary>
        /// Replaces any earlier snapshot of the same scene, so several changes before a save leave
        /// only the latest state. dirtyDelay goes to MakeDirty: 0 for level changes and point
        /// gains, BOSSPOINT_DIRTY_DELAY for kills that earn no point.
        /// </summary>
        public UpgradeData SetDirtyUpgradeData(Guid sceneId, float dirtyDelay) {
            string key = sceneId.ToString();
            var upgradeData = GetUpgradeData(sceneId, true);
            if (!mSyncDict.ContainsKey(key)) {
                mSyncDict.Add(key, MiniJSON.Converter.Serialize(upgradeData));
            } else {
                mSyncDict[key] = MiniJSON.Converter.Serialize(upgradeData);
            }
            this.MakeDirty(dirtyDelay);
            return upgradeData;
        }

        /// <summary>
        /// Read-only: add is false, so asking about an unknown scene returns 0 without creating a
        /// record.
        /// </summary>
        public int GetUpgradeLevel(Guid sceneId, DungeonOfficeFactor factor) {
            var upgradeData = GetUpgradeData(sceneId, false);
            if (upgradeData == null) {
                return 0;
            }
            return upgradeData.GetLevel(factor);
        }

        public float GetUpgradeValue(Guid sceneId, DungeonOfficeFactor factor) {
            // For the scene the character is in, returns the cached value built by
            // UpgradeVale.Setup. Other scenes are computed from their stored level, giving 0 when
            // there is no record or no manager.
            if (character && character.actor.scene && character.actor.scene.templateId == sceneId) {
                return upgradeValue.GetValue(factor);
            }
            var upgradeData = GetUpgradeData(sceneId, false);
            if (upgradeData == null) {
                return 0f;
            }
            return ManagerBase<DungeonOfficeManager>.instance ? ManagerBase<DungeonOfficeManager>.instance.GetUpgradeValue(factor, upgradeData.GetLevel(factor)) : 0f;
        }

        /// <summary>
        /// Creates the record if needed, logs the previous and new level when system logging is on,
        /// and queues a save with delay 0.
        /// </summary>
        public void SetUpgradeLevel(Guid sceneId, DungeonOfficeFactor factor, int level) {
            var upgradeData = GetUpgradeData(sceneId, true);
            var prevLevel = upgradeData.GetLevel(factor);
            upgradeData.SetLevel(factor, level);
            if (character && character.useSystemLog) {
                character.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "DungeonOffice.Upgrade", string.Empty, "Factor", factor.ToString(), "PrevLevel", prevLevel.ToString(), "NextLevel", level.ToString())
                    .AddLogValues(SceneManager.instance.GetTemplate(sceneId), "Scene");
            }
            SetDirtyUpgradeData(sceneId, 0f);
        }

        /// <summary>
        /// 몬스터 킬을 추가합니다.
        /// 기준 킬 수 달성시 몬스터 포인트를 얻습니다.
        /// 현재 몬스터 포인트를 반환합니다.
        /// </summary>
        public int AddMonsterKillCount(Guid sceneId, int count) {
            // Points count the whole hundreds crossed. With 190 kills plus 25, prev is 1 and next
            // is 2, so one point is added and the save is queued at once; 215 plus 10 stays at 2,
            // so the save waits BOSSPOINT_DIRTY_DELAY seconds.
            var upgradeData = GetUpgradeData(sceneId, true);
            int prevPoint = upgradeData.monsterKill / DungeonOffice.MONSTER_KILL_PER_POINT;
            upgradeData.monsterKill += count;
            int nextPoint = upgradeData.monsterKill / DungeonOffice.MONSTER_KILL_PER_POINT;
            if (prevPoint < nextPoint) {
                if (character && character.useSystemLog) {
                    // The logged next point is computed before monsterPoint changes, so it equals
                    // the value assigned just after.
                    character.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "DungeonOffice.MonsterPoint", string.Empty, "PrevPoint", upgradeData.monsterPoint.ToString(), "NextPoint", (upgradeData.monsterPoint + nextPoint - prevPoint).ToString())
                        .AddLogValues(SceneManager.instance.GetTemplate(sceneId), "Scene");
                }
                upgradeData.monsterPoint += nextPoint - prevPoint;
                SetDirtyUpgradeData(sceneId, 0f);
            } else {
                SetDirtyUpgradeData(sceneId, DungeonOffice.BOSSPOINT_DIRTY_DELAY);
            }
            return upgradeData.monsterPoint;
        }

        /// <summary>
        /// Neither this getter nor GetMonsterKill creates a record; unknown scenes report 0.
        /// </summary>
        public int GetMonsterPoint(Guid sceneId) {
            var upgradeData = GetUpgradeData(sceneId, false);
            return upgradeData != null ? upgradeData.monsterPoint : 0;
        }

        public int GetMonsterKill(Guid sceneId) {
            var upgradeData = GetUpgradeData(sceneId, false);
            return upgradeData != null ? upgradeData.monsterKill : 0;
        }

        #endregion
    }
}
