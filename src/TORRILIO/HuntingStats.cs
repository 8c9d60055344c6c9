using System;
using System.Collections.Generic;
using NorneFen.Network;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    /// <summary>
    /// - 사냥 통계 -
    /// A character's hunting record, saved as its sub data: the total kill count, and for each
    /// monster template a HuntingStat with its kills, the items it dropped and whether its drop
    /// reward was received.
    /// </summary>
    [Serializable]
    [NetworkDataContainerBranch("HuntingStats")]
    public class HuntingStats : ITemplateInstanceSubData
    {
        /// <summary>
        /// Kills and drops wait 60 seconds before saving, so a run of kills becomes one save.
        /// </summary>
        public const float DIRTY_DELAY = 60f;

        public enum NetworkData
        {
            KillCount = 101,
            Stats = 102,
        }

        /// <summary>
        /// Keyed by the monster's template Guid string.
        /// </summary>
        public Dictionary<string, HuntingStat> statDict = new Dictionary<string, HuntingStat>();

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

        public string subDataName { get { return "HuntingStats"; } set { } }

        public Guid serverUserId { get; set; }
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
        /// Pending changes are dropped only once the server accepts them.
        /// </summary>
        public void OnPostReceive(ResponsePacket response)
        {
            if (response.errorCode == NetworkErrorCode.OK)
            {
                mSyncDict.Clear();
            }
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

        public bool SaveNetworkData(bool force = false)
        {
            return TemplateInstanceSubDataExtension.SaveNetworkData(this, force);
        }
        public bool LoadNetworkData(params Action<RequestPacket, ResponsePacket>[] onResponses)
        {
            return TemplateInstanceSubDataExtension.LoadNetworkData(this, onResponses);
        }
        public void ClearSubData()
        {
            foreach (var pair in statDict)
            {
                pair.Value.Dispose();
            }
            statDict.Clear();
            mSyncDict.Clear();
            mKillCount = 0;
        }
        public virtual void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            systemLog.AddLogValue(key + ".KillCount", killCount.ToString());
            foreach (var pair in statDict)
            {
                Character monster = (CharacterManager.instance != null) ? CharacterManager.instance.GetTemplate(new Guid(pair.Key)) as Character : null;
                systemLog.AddLogValue(key + "." + ((monster != null) ? monster.templateName : pair.Key),
                    JsonDotNetHelper.ToJson(MiniJSON.Converter.Serialize(pair.Value, true, false)));
            }
        }

        int mKillCount;

        /// <summary>
        /// Every monster killed, whatever its kind.
        /// </summary>
        [DataObservable]
        [NetworkData((int)HuntingStats.NetworkData.KillCount)]
        public int killCount
        {
            get { return mKillCount; }
            set { this.CheckUpdateData("killCount", ref mKillCount, value); }
        }

        /// <summary>
        /// Holds only the stats changed since the last successful save, each serialized when it
        /// was marked dirty.
        /// </summary>
        Dictionary<string, object> mSyncDict = new Dictionary<string, object>();

        [NetworkData((int)HuntingStats.NetworkData.Stats)]
        public Dictionary<string, object> syncDict
        {
            get { return mSyncDict; }

            set
            {
                // Server data is written into the existing stats in place, so stats not in the
                // payload remain.
                object toVal = statDict;
                MiniJSON.Converter.Deserialize(value, ref toVal);
                Validate();
            }
        }

        /// <summary>
        /// How many monsters have all their drops found and their reward not yet received.
        /// </summary>
        [DataObservable]
        public int monsterDropRewardCount
        {
            get
            {
                int count = 0;
                foreach (var pair in statDict)
                {
                    if (pair.Value.canReceiveReward)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Ties the loaded stats to this container and their monsters, and works out which rewards
        /// can be received.
        /// </summary>
        public void Validate()
        {
            foreach (var pair in statDict)
            {
                HuntingStat stat = pair.Value;
                stat.huntingStats = this;
                try
                {
                    stat.characterId = new Guid(pair.Key);
                }
                catch (Exception e)
                {
                    LogMon.LogError(e);
                }
            }

            foreach (var pair in statDict)
            {
                pair.Value.UpdateReceiveReward();
            }

            this.UpdateData("monsterDropRewardCount", monsterDropRewardCount);
        }

        /// <summary>
        /// With add false, a monster never recorded gives null; with add true, a new stat is made.
        /// </summary>
        public HuntingStat GetStat(Guid monsterId, bool add)
        {
            if (monsterId == Guid.Empty)
                return null;

            string key = monsterId.ToString();
            HuntingStat stat;
            if (!statDict.TryGetValue(key, out stat))
            {
                if (!add) return null;

                stat = HuntingStat.New();
                stat.huntingStats = this;
                stat.characterId = monsterId;
                statDict.Add(key, stat);
            }
            return stat;
        }

        public void RemoveStat(Guid monsterId)
        {
            string key = monsterId.ToString();
            HuntingStat stat;
            if (!statDict.TryGetValue(key, out stat))
                return;

            statDict.Remove(key);
            stat.Dispose();

            // The saved stat is emptied, since removing it from the payload would leave it on the
            // server.
            mSyncDict[key] = MiniJSON.Converter.Serialize(new HuntingStat(), true, false);
            this.MakeDirty(0f);
            this.UpdateData("monsterDropRewardCount", monsterDropRewardCount);
        }

        /// <summary>
        /// Serializes the monster's stat for the next save, which comes after dirtyDelay seconds.
        /// </summary>
        public HuntingStat SetDirtyStat(Guid monsterId, float dirtyDelay)
        {
            HuntingStat stat = GetStat(monsterId, true);
            if (stat == null)
                return null;

            mSyncDict[monsterId.ToString()] = MiniJSON.Converter.Serialize(stat, true, false);
            this.MakeDirty(dirtyDelay);
            return stat;
        }

        /// <summary>
        /// Counts kills of the monster and in the total; saveNow saves without the usual delay.
        /// </summary>
        public int AddKillCount(Guid monsterId, int count, bool saveNow = false)
        {
            HuntingStat stat = GetStat(monsterId, true);
            if (stat == null)
                return 0;

            stat.killCount += count;
            killCount += count;

            SetDirtyStat(monsterId, saveNow ? 0f : DIRTY_DELAY);
            return stat.killCount;
        }

        /// <summary>
        /// 0 for a monster never killed.
        /// </summary>
        public int GetKillCount(Guid monsterId)
        {
            HuntingStat stat = GetStat(monsterId, false);
            return stat == null ? 0 : stat.killCount;
        }

        /// <summary>
        /// Clears the monster's kills; the total is left as it is.
        /// </summary>
        public void ResetKillCount(Guid monsterId)
        {
            HuntingStat stat = GetStat(monsterId, false);
            if (stat == null)
                return;

            stat.killCount = 0;
            SetDirtyStat(monsterId, 0f);
        }

        public int AddItemCount(Guid monsterId, Guid itemId, int count = 1)
        {
            HuntingStat stat = GetStat(monsterId, true);
            if (stat == null)
                return 0;

            int itemCount = stat.AddItemCount(itemId, count);
            SetDirtyStat(monsterId, DIRTY_DELAY);
            return itemCount;
        }

        /// <summary>
        /// -1 when the item was never recorded for the monster.
        /// </summary>
        public int GetItemCount(Guid monsterId, Guid itemId)
        {
            HuntingStat stat = GetStat(monsterId, false);
            return stat == null ? -1 : stat.GetItemCount(itemId);
        }

        public float GetItemDropRate(Guid monsterId, Guid itemId)
        {
            HuntingStat stat = GetStat(monsterId, false);
            return stat == null ? 0f : stat.GetItemDropRate(itemId);
        }

        public bool IsRewarded(Guid monsterId)
        {
            HuntingStat stat = GetStat(monsterId, false);
            return stat != null && stat.isRewarded;
        }

        public bool CanReceiveReward(Guid monsterId)
        {
            HuntingStat stat = GetStat(monsterId, false);
            return stat != null && stat.canReceiveReward;
        }

        public void SetRewarded(Guid monsterId, bool rewarded)
        {
            HuntingStat stat = GetStat(monsterId, true);
            if (stat == null || stat.isRewarded == rewarded)
                return;

            stat.isRewarded = rewarded;
            SetDirtyStat(monsterId, 0f);
        }

        /// <summary>
        /// Makes the monster's drop reward receivable again once all its drops are found.
        /// </summary>
        public void ResetRewarded(Guid monsterId)
        {
            SetRewarded(monsterId, false);
        }
    }
}
