/*
 * Keeps a character's progress per scene, namely monster and PK tickets, boss points, a count of
 * filled boss gauges, and cleared, rewarded and downloaded flags, and carries it through the
 * network data layer. Records live in sceneDataDict under the string form of the scene id, and
 * sceneDataList holds the same objects for passes over all records. Each change goes through
 * SetDirtySceneData, which stores a serialized copy of that scene's record in mSyncDict, the
 * outgoing syncDict field, and marks the container dirty; a successful save or receive empties
 * mSyncDict. Incoming syncDict values are deserialized into sceneDataDict, and Validate rebuilds
 * the list from the dictionary and repairs fields that disagree. Volatile scenes lose their clear
 * state and boss points after each received response.
 */
using System;
using System.Collections.Generic;
using NorneFen.Network;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;
using Newtonsoft.Json;

namespace TORRILIO
{
    [Serializable]
    [NetworkDataContainerBranch("SceneData")]
    public class CharacterSceneData : ITemplateInstanceSubData
    {
        /// <summary>
        /// Dirty delay used for boss point changes; ticket and flag changes use 0.
        /// </summary>
        public const float BOSSPOINT_DIRTY_DELAY = 60f;

        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        public class SceneData : IDataContainer
        {
            public string sceneId;
            /// <summary>
            /// Copied from the scene's options; records marked volatile are reset by
            /// ClearVolatileData.
            /// </summary>
            public bool isVolatile;
            public bool isCleared;
            [JsonProperty]
            [JSONData]
            public int monsterTickets;
            [JsonProperty]
            [JSONData]
            public int pkTickets;
            [JsonProperty]
            [JSONData]
            public int bossPoint;
            [JsonProperty]
            [JSONData]
            public int bossPointFull;
            [JsonProperty]
            [JSONData]
            public bool isRewarded;
            [JsonProperty]
            [JSONData]
            public bool isDownloaded;

            /// <summary>
            /// Tickets and the rewarded and downloaded flags survive; only the clear state and boss
            /// progress are reset.
            /// </summary>
            public void Clear()
            {
                this.isCleared = false;
                this.bossPoint = 0;
                this.bossPointFull = 0;
            }
        }

        /// <summary>
        /// Holds the same objects as sceneDataDict; Validate rebuilds it and leaves out entries
        /// whose scene cannot be found.
        /// </summary>
        public List<SceneData> sceneDataList = new List<SceneData>();
        public Dictionary<string, SceneData> sceneDataDict = new Dictionary<string, SceneData>();

        public Character character { get; set; }

        public ITemplateInstanceBase templateInstance { get { return this.character; } }

        public LoginUser loginUser
        {
            get { return (this.character != null) ? this.character.loginUser : null; }
        }

        [SerializeField]
        NetworkDataStatus mNetworkDataStatus = new NetworkDataStatus();
        public NetworkDataStatus networkDataStatus { get { return this.mNetworkDataStatus; } }
        public bool isLoadingLinkedNetworkData { get { return false; } }
        public bool isDestroyedNetworkDataContainer { get { return this.IsDestroyedSubData(); } }
        public bool ignoreNetworkSave { get { return false; } }

        public string subDataName { get { return "SceneData"; } set { } }

        public Guid serverUserId { get; set; }
        /// <summary>
        /// Reading comes from the owning character, or Guid.Empty without one; writing stores into
        /// serverUserId.
        /// </summary>
        public Guid userId { get { return (templateInstance == null) ? Guid.Empty : templateInstance.userId; } set { serverUserId = value; } }

        public bool backupWithSystemLog { get { return true; } }

        public virtual string debugInfo { get { return this.DebugInfo(); } }

        public void OnPreSend(RequestPacket request)
        {
        }
        public void OnPostSend(RequestPacket request)
        {
        }
        public void OnPreReceive(ResponsePacket response)
        {
        }
        /// <summary>
        /// Pending changes are dropped only on success, but volatile records are reset after every
        /// response, successful or not.
        /// </summary>
        public void OnPostReceive(ResponsePacket response)
        {
            if (response.errorCode == NetworkErrorCode.OK)
            {
                mSyncDict.Clear();
            }
            
            ClearVolatileData();
        }
        public void OnRequestDeleteNetworkData(RequestPacket request)
        {
        }
        public void OnReceiveDeleteNetworkData(ResponsePacket response)
        {
        }
        public virtual void OnSavedNetworkData(ResponsePacket response)
        {
            if (response.errorCode == NetworkErrorCode.OK)
            {
                mSyncDict.Clear();
            }
        }

        /// <summary>
        /// Raised with the scene id and its record after changes to tickets, boss points, the
        /// cleared flag and the rewarded flag.
        /// </summary>
        public static EventDelegates2<Guid, SceneData> onChangeSceneData = new EventDelegates2<Guid, SceneData>();

        public enum NetworkData
        {
            SceneData = 101,
        }

        public bool SaveNetworkData(bool force = false)
        {
            return TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }
        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
        {
            return TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }
        /// <summary>
        /// Empties both collections and the pending changes without marking anything dirty.
        /// </summary>
        public void ClearSubData()
        {
            sceneDataDict.Clear();
            sceneDataList.Clear();
            mSyncDict.Clear();
        }
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            foreach (var pair in sceneDataDict)
            {
                // Falls back to the raw id string as the log key when the scene is unknown or
                // SceneManager is absent.
                Scene scene = (SceneManager.instance != null) ? SceneManager.instance.GetTemplate(new Guid(pair.Key)) as Scene : null;
                systemLog.AddLogValue(key + "." + ((scene != null) ? scene.templateNameForLog : pair.Key),
                    JsonDotNetHelper.ToJson(pair.Value));
            }
        }

        /// <summary>
        /// Pending outgoing changes: each scene id string maps to that record's serialized form at
        /// the moment it was marked dirty.
        /// </summary>
        Dictionary<string, object> mSyncDict = new Dictionary<string, object>();

        /// <summary>
        /// The NetworkData id binds this property to the SceneData entry of the container's network
        /// data.
        /// </summary>
        [NetworkData((int)CharacterSceneData.NetworkData.SceneData)]
        public Dictionary<string, object> syncDict
        {
            get { return mSyncDict; }

            set
            {
                // 기존 데이터를 덮어씌운다.
                object toVal = sceneDataDict;
                // sceneDataDict itself is passed by ref as the target; sceneDataList is not
                // updated here, and Validate rebuilds it from the dictionary.
                MiniJSON.Converter.Deserialize(value, ref toVal);
            }
        }

        /// <summary>
        /// Keys come from Guid.ToString(), so lookups must use the same format; with add false, a
        /// missing scene returns null and nothing is created.
        /// </summary>
        public SceneData GetSceneData(Guid sceneId, bool add)
        {
            string sceneIdString = sceneId.ToString();
            SceneData sceneData;
            Scene scene = SceneManager.instance.GetTemplate(sceneId) as Scene;
            if (!sceneDataDict.TryGetValue(sceneIdString, out sceneData))
            {
                if (!add) return null;

                sceneData = new SceneData();
                sceneData.sceneId = sceneIdString;
                // An unknown scene template gives a non-volatile record.
                sceneData.isVolatile = scene ? scene.sceneOptions.isVolatile : false;

                // Added to both collections so that the list keeps mirroring the dictionary.
                sceneDataDict.Add(sceneIdString, sceneData);
                sceneDataList.Add(sceneData);
            }
            return sceneData;
        }

        /// <summary>
        /// Walks the list rather than the dictionary, so records that Validate left out of the list
        /// are not reset.
        /// </summary>
        public void ClearVolatileData()
        {
            for (int i = 0; i < sceneDataList.Count; i++)
            {
                SceneData sceneData = sceneDataList[i];
                if (sceneData.isVolatile)
                {
                    sceneData.Clear();
                }
            }
        }

        public SceneData SetDirtySceneData(Guid sceneId, float dirtyDelay)
        {
            string sceneIdString = sceneId.ToString();
            SceneData sceneData = GetSceneData(sceneId, true);

            // Stores a snapshot: changes made to the record after this call are carried only if it
            // is called again, and each call overwrites that scene's single entry.
            if (!mSyncDict.ContainsKey(sceneIdString))
            {
                mSyncDict.Add(sceneIdString, MiniJSON.Converter.Serialize(
                    sceneData, true, false));
            }
            else
            {
                mSyncDict[sceneIdString] = MiniJSON.Converter.Serialize(
                    sceneData, true, false);
            }
            this.MakeDirty(dirtyDelay);
            return sceneData;
        }

        /// <summary>
        /// Rebuilds sceneDataList from the dictionary and repairs each record against its scene.
        /// </summary>
        public void Validate()
        {
            sceneDataList.Clear();

            var dictValues = sceneDataDict;
            foreach (var pair in dictValues)
            {
                SceneData sceneData = pair.Value;

                Scene scene = null;

                // A key that is not a valid Guid throws here; the error is logged and the record
                // stays in the dictionary but is left out of the list.
                try
                {
                    Guid sceneId = new Guid(pair.Key);
                    scene = SceneManager.instance.GetTemplate(sceneId) as Scene;
                }
                catch (Exception e)
                {
                    LogMon.LogError(e);
                }

                sceneData.sceneId = pair.Key;

                if (!scene) continue;
                sceneData.isVolatile = scene.sceneOptions.isVolatile;

                // For every scene found, isCleared is recomputed from the scene's boss kill state
                // rather than taken from stored data.
                sceneData.isCleared = scene.KilledSceneBoss(this.character);
                if (sceneData.monsterTickets < 0)
                {
                    LogMon.LogError("CharacterSceneData.Validate() error : Scene (" + scene._templateName + "), MonsterTickets (" + sceneData.monsterTickets + ") !!!");
                    sceneData.monsterTickets = 0;
                }
                if (sceneData.pkTickets < 0)
                {
                    LogMon.LogError("CharacterSceneData.Validate() error : Scene (" + scene._templateName + "), PkTickets (" + sceneData.pkTickets + ") !!!");
                    sceneData.pkTickets = 0;
                }

                // Example: maxBossPoint 100 and 250 recorded kills give newPointFull 2; if
                // bossPointFull is still 0 it is raised to 1, not 2.
                if (scene.maxBossPoint > 0 && !sceneData.isVolatile)
                {
                    int killCount = scene.GetMonsterKillCount(this.character, false, true);

                    int newPointFull = killCount / scene.maxBossPoint;
                    if (sceneData.bossPointFull == 0 && newPointFull > 0)
                    {
                        sceneData.bossPointFull = 1;
                        // GetSceneData finds the existing entry here, so the dictionary being
                        // enumerated is not modified.
                        SetDirtySceneData(scene.templateId, 1f);
                        LogMon.LogError("CharacterSceneData.Validate() error : Scene (" + scene._templateName + "), BossPointFull (0), HuntingStat KillCount (" + killCount + ") !!!");
                    }
                }

                sceneDataList.Add(sceneData);

                // 혹시 모를 bossPointFull, bossPoint, isCleared 가 어긋난 상황을 체크?
                if (sceneData.bossPointFull == 0)
                {
                    // A full gauge or a granted reward implies the gauge has filled at least once.
                    if (sceneData.bossPoint >= scene.maxBossPoint || sceneData.isRewarded)
                    {
                        SetDirtySceneData(scene.templateId, 1f);
                        sceneData.bossPointFull = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only: returns 0 for a null scene or a scene without a record, and creates nothing.
        /// </summary>
        public int GetMonsterTicket(Scene scene)
        {
            if (!scene) return 0;
            SceneData sceneData = GetSceneData(scene.templateId, false);
            if (sceneData == null) return 0;

            return sceneData.monsterTickets;
        }

        public int GetPkTicket(Scene scene)
        {
            if (!scene) return 0;
            SceneData sceneData = GetSceneData(scene.templateId, false);
            if (sceneData == null) return 0;

            return sceneData.pkTickets;
        }

        /// <summary>
        /// A negative count spends tickets; the change is marked dirty with no delay and announced,
        /// and the new total is returned.
        /// </summary>
        public int AddMonsterTicket(Scene scene, int ticketCount)
        {
            if (!scene) return 0;
            SceneData sceneData = GetSceneData(scene.templateId, true);
            sceneData.monsterTickets += ticketCount;
            SetDirtySceneData(scene.templateId, 0f);
            onChangeSceneData.Invoke(scene.templateId, sceneData);
            return sceneData.monsterTickets;
        }

        public int AddPkTicket(Scene scene, int ticketCount = 1)
        {
            if (!scene) return 0;
            SceneData sceneData = GetSceneData(scene.templateId, true);
            sceneData.pkTickets += ticketCount;
            SetDirtySceneData(scene.templateId, 0f);
            onChangeSceneData.Invoke(scene.templateId, sceneData);
            return sceneData.pkTickets;
        }

        /// <summary>
        /// Returns bossPoint / maxBossPoint; justFilled is true only on the call that crosses the
        /// maximum.
        /// </summary>
        public float AddBossPoint(Scene scene, int point, out bool justFilled)
        {
            justFilled = false;
            if (!scene || (scene.maxBossPoint == 0)) return 0f;

            SceneData sceneData = GetSceneData(scene.templateId, true);

            int lastBossPoint = sceneData.bossPoint;
            // A zero point only reports progress, with no save and no event.
            if (point == 0)
            {
                return sceneData.bossPoint / (float)scene.maxBossPoint;
            }
            else if (scene.sceneOptions.exceedBossPoint)
            {
                // exceedBossPoint lets points grow past the maximum; otherwise they are clamped to
                // 0..maxBossPoint.
                sceneData.bossPoint += point;
            }
            else
            {
                sceneData.bossPoint = Mathf.Clamp(sceneData.bossPoint + point, 0, scene.maxBossPoint);
            }
            if (point != 0)
            {
                SetDirtySceneData(scene.templateId, BOSSPOINT_DIRTY_DELAY);
                onChangeSceneData.Invoke(scene.templateId, sceneData);
            }

            float bossPointPercent = sceneData.bossPoint / (float)scene.maxBossPoint;
            // Example: max 100, bossPoint 90 and point 20 give 100 (or 110 when exceeding), a
            // ratio of 1.0 (or 1.1), and since 90 < 100 the counter rises once; a later call
            // starting from 100 does not count again.
            if (lastBossPoint < scene.maxBossPoint && bossPointPercent >= 1f)
            {
                sceneData.bossPointFull++;
                justFilled = true;
                // The pending save was taken before the count rose, so it is taken again.
                SetDirtySceneData(scene.templateId, BOSSPOINT_DIRTY_DELAY);
            }
            // Raises the counter when the gauge is full but was never counted, as with a record
            // that already stood at the maximum with a zero counter.
            if (sceneData.bossPoint >= scene.maxBossPoint && sceneData.bossPointFull == 0)
            {
                LogMon.LogError("CharacterSceneData.AddBossPoint() error : Character (" + ((character != null) ? character.debugInfo : "null") + "), bossPoint (" + sceneData.bossPoint + ") exceeds maxBossPoint (" + scene.maxBossPoint + "), and bossPointFull is zero !!!");
                sceneData.bossPointFull = 1;
            }

            return bossPointPercent;
        }

        /// <summary>
        /// Creates no record, and returns 0 for scenes without a boss gauge.
        /// </summary>
        public int GetBossPoint(Scene scene)
        {
            if (!scene || (scene.maxBossPoint == 0)) return 0;

            SceneData sceneData = GetSceneData(scene.templateId, false);
            return sceneData == null ? 0 : sceneData.bossPoint;
        }

        /// <summary>
        /// Resets only the gauge; bossPointFull keeps its count.
        /// </summary>
        public void ClearBossPoint(Scene scene)
        {
            if (!scene || (scene.maxBossPoint == 0)) return;

            SceneData sceneData = GetSceneData(scene.templateId, true);
            sceneData.bossPoint = 0;
            SetDirtySceneData(scene.templateId, 0f);
            onChangeSceneData.Invoke(scene.templateId, sceneData);
        }

        public bool IsCleared(Scene scene)
        {
            // A null scene counts as cleared, while a scene with no record does not.
            if (!scene) return true;
            SceneData sceneData = GetSceneData(scene.templateId, false);
            return sceneData == null ? false : sceneData.isCleared;
        }

        /// <summary>
        /// Announces the change but does not mark the record dirty; Validate recomputes isCleared
        /// for known scenes in any case.
        /// </summary>
        public void SetCleared(Scene scene)
        {
            SceneData sceneData = GetSceneData(scene.templateId, true);
            sceneData.isCleared = true;
            onChangeSceneData.Invoke(scene.templateId, sceneData);
        }

        public int GetBossPointFull(Scene scene)
        {
            if (!scene) return 0;
            // Unlike the ticket getters, this creates a record if none exists, without marking it
            // dirty.
            SceneData sceneData = GetSceneData(scene.templateId, true);
            return sceneData.bossPointFull;
        }

        /// <summary>
        /// Changes the counter and marks the record dirty, but raises no change event.
        /// </summary>
        public int AddBossPointFull(Scene scene, int point)
        {
            if (!scene) return 0;
            SceneData sceneData = GetSceneData(scene.templateId, true);
            sceneData.bossPointFull += point;
            SetDirtySceneData(scene.templateId, 0f);
            return sceneData.bossPointFull;
        }

        public bool IsRewarded(Scene scene)
        {
            if (!scene) return false;
            SceneData sceneData = GetSceneData(scene.templateId, true);
            return sceneData.isRewarded;
        }

        /// <summary>
        /// Setting the value it already has does nothing, so no save and no event are triggered.
        /// </summary>
        public void SetRewarded(Scene scene, bool rewarded = true)
        {
            if (!scene) return;

            SceneData sceneData = GetSceneData(scene.templateId, true);
            if (sceneData.isRewarded == rewarded) return;

            sceneData.isRewarded = rewarded;
            SetDirtySceneData(scene.templateId, 0f);
            onChangeSceneData.Invoke(scene.templateId, sceneData);
        }

        public bool IsDownloaded(Scene scene)
        {
            if (!scene) return false;
            SceneData sceneData = GetSceneData(scene.templateId, true);
            return sceneData.isDownloaded;
        }

        /// <summary>
        /// Marks the record dirty on a change but raises no change event.
        /// </summary>
        public void SetDownloaded(Scene scene, bool downloaded = true)
        {
            if (!scene) return;

            SceneData sceneData = GetSceneData(scene.templateId, true);
            if (sceneData.isDownloaded == downloaded) return;

            sceneData.isDownloaded = downloaded;
            SetDirtySceneData(scene.templateId, 0f);
        }
    }
}
