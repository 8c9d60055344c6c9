/*
 * A game player that adds currencies, a house, owned NPCs and friends-level rewards to the base
 * player. `money` and `cc` are held in the form returned by `CryptionManager.Encrypt` and read
 * back through `ToInt32`. A real change notifies observers and marks the player dirty. The house
 * is loaded from `houseIdPair` through the structure manager, and NPCs are added to both the base
 * character set and a local list. The friends level sums each friend's SNS "Level" value with a
 * per-friend cap. The reward count counts reward tiers reached but not yet claimed.
 */
using NorneFen;
using NorneFen.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GDK = NorneFen.GDK;
using UI = NorneFen.UI;
using Util = NorneFen.Util;
using LocalizationDic = System.Collections.Generic.Dictionary<string, string>;

namespace TORRILIO
{
	public class Player : GDK.Player
	{
        public enum NetworkData : int
        {
            // 1~99 GDK.Player.NetworkData 참조
            Money = 101,
			CC = 102,
			HouseId = 105,
			PlayingCharacter = 106,
			FriendsRewardLevel = 107,
		}
		#region 변수
		/// <summary>
		/// Both fields hold encrypted values and are only meaningful through the properties.
		/// </summary>
		private ulong mMoney;
		private ulong mCc;
		private House mHouse;
		private List<NPC> mNPCs = new List<NPC>();
		private GuidList mHouseIdPair = GuidList.Empty;
		private GuidList mPlayingCharacter = GuidList.Empty;

		private int mFriendsLevel;
		private int mFriendsRewardCount;
		/// <summary>
		/// Claimed friends levels. `SetRewardedFriendsLevel` keeps this list sorted ascending,
		/// while the array setter copies values in the order received.
		/// </summary>
		private List<int> mRewardedFriendsLevels = new List<int>();
		#endregion 변수

		public Player()
		{

		}

		#region 프로퍼티
		[DataObservable]
		[NetworkData((byte)NetworkData.Money)]
		public int money
		{
			get
			{
				return CryptionManager.ToInt32(mMoney);
			}

			set
			{
				// Compares decrypted values. An equal value neither notifies nor marks the player
				// dirty.
				var before = money;
				if(before == value)
					return;

				mMoney = CryptionManager.Encrypt(value);
				this.UpdateData(nameof(money), value);
				this.MakeDirty();

			}
		}

		[DataObservable]
		[NetworkData((byte)NetworkData.CC)]
		public int cc
		{
			get
			{
				return CryptionManager.ToInt32(mCc);
			}

			set
			{
				var before = cc;
				if(before == value)
					return;

				// Only the local player plays a sound. `value > before` chooses the gain sound or
				// the loss sound, based on the value before it is stored.
				if(D.selfPlayer == this &&
					CurrencyManager.instance)
				{
					CurrencyManager.instance.PlayCurrencySound(CurrencyType.CC, value > before);
				}

				mCc = CryptionManager.Encrypt(value);
				this.UpdateData(nameof(cc), value);
				this.MakeDirty();
			}
		}

		public List<NPC> npcs	{get{return mNPCs;}}
		/// <summary>
		/// True while any NPC is still loading. With no NPCs it is false.
		/// </summary>
		public bool isLoadingNPCs
		{
			get
			{
				for(int i = 0; i < mNPCs.Count; ++i)
				{
					var npc = mNPCs[i];
					if(npc.IsLoadingNetworkData())
						return true;
				}

				return false;
			}
		}

		[DataObservable]
		[NetworkData((byte)NetworkData.HouseId)]
		// IdPair of player's house
		public GuidList houseIdPair
		{
			get
			{
				return mHouseIdPair;
			}

			set
			{
				if(this.CheckUpdateData(nameof(houseIdPair), ref mHouseIdPair, value))
					this.MakeDirty();
			}
		}

		public House house	{get{return mHouse;}}
		/// <summary>
		/// False when no house is loaded.
		/// </summary>
		public bool isLoadingHouse {	get { return house && house.IsLoadingNetworkData(); }	}

		[DataObservable]
		public GuidList playingCharacter
		{
			get
			{
				return mPlayingCharacter;
			}
			set
			{
				if(this.CheckUpdateData(nameof(playingCharacter), ref mPlayingCharacter, value))
					this.MakeDirty();
			}
		}

		[NetworkData((byte)NetworkData.FriendsRewardLevel)]
		public int[] rewardedFriendsLevels
		{
			get
			{
				// Returns a new array on each read, so editing it leaves the list unchanged.
				return mRewardedFriendsLevels.ToArray();
			}
			set
			{
				mRewardedFriendsLevels.Clear();
				for(int i = 0; i < value.Length; ++i)
					mRewardedFriendsLevels.Add(value[i]);
			}
		}

		/// <summary>
		/// Takes the last element, which is the highest only when the list is sorted. For example,
		/// [3, 5, 10] gives 10, and an empty list gives 0.
		/// </summary>
		public int maxRewardedFriendsLevel	{	get { return (mRewardedFriendsLevels.Count > 0) ? mRewardedFriendsLevels[mRewardedFriendsLevels.Count - 1] : 0; }	}

		[DataObservable]
		public int friendsLevel
		{
			get
			{
				return mFriendsLevel;
			}
			set
			{
				if(this.CheckUpdateData(nameof(friendsLevel), ref mFriendsLevel, value))
				{
				}
			}
		}

		[DataObservable]
		public int friendsRewardCount
		{
			get
			{
				return mFriendsRewardCount;
			}
			set
			{
				this.CheckUpdateData(nameof(friendsRewardCount), ref mFriendsRewardCount, value);
			}
		}
		#endregion 프로퍼티

		protected override void Awake()
        {
			base.Awake();
		}

        public override IEnumerator ProcessSetupPlayer()
		{
			DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Get("Message/LoadingPlayer"), true);

			yield return base.ProcessSetupPlayer();
		}
        protected override void OnReceivePlayerData(NorneFen.Network.RequestPacket request, ResponsePacket response)
		{
			base.OnReceivePlayerData(request, response);

			if(response.errorCode == NetworkErrorCode.OK)
			{
				// The dummy server keeps no player data: it hands a new player the plot of a house, not built yet.
				if(houseIdPair == GuidList.Empty && NetworkManager.instance.isDummy)
				{
					// Builds a level-0 house from the first house template, gives it a fresh id,
					// and stores its id pair.
					House plot = GDK.StructureManager.instance.CreateInstance(GDK.StructureManager.instance.GetTemplates<House>()[0].templateId, Guid.NewGuid()) as House;
					plot.upgradeLevel = 0;
					houseIdPair = plot.idPair;
				}
				DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Get("Message/LoadingPlayer/OK"), false);
			}
			else
			{
				DataProxy.instance.AddLoadingLog(LocalizationManager.instance.Format("Message/LoadingPlayer/Failed", response.errorString), false, true);
			}
		}
		public void AddNPC(NPC npc)
		{
			// Adding an NPC already in the list does nothing, so nothing is duplicated.
			if(mNPCs.Exists(x => x == npc))
				return;
			AddCharacter(npc);
			mNPCs.Add(npc);
			this.MakeDirty();
		}

		public void RemoveNPC(NPC npc)
		{
			RemoveCharacter(npc);
			mNPCs.Remove(npc);
			this.MakeDirty();
		}
		public void LoadNPCs()
		{
			for(int i = 0; i < mNPCs.Count; ++i)
				mNPCs[i].Load();
		}

		public void UnloadNPCs()
		{
			for(int i = 0; i < mNPCs.Count; ++i)
				mNPCs[i].Unload();
		}

		public void LoadHouse()
		{
			// With an empty id pair nothing changes and any loaded house stays.
			if(houseIdPair != GuidList.Empty)
			{
				// A loaded house with a different id is removed before the new one is fetched.
				if(house && house.idPair != houseIdPair)
					GDK.StructureManager.instance.RemoveInstance(house);

				mHouse = GDK.StructureManager.instance.GetOrRequestNetworkInstance(houseIdPair, false, true, null) as House;

				if(!house)
				{
					LogMon.LogError("Player.LoadHouse() error : StructureManager.RequestNetworkInstance() failed, idPair (" + houseIdPair.ToString() + ") !!!");
					return;
				}

				// Gives the house a back-reference to its owning player.
				house.player = this;
			}
		}

		public bool IsReceivedFriendsLevelReward(int friendsLevel)
		{
			return mRewardedFriendsLevels.Contains(friendsLevel);
		}

		public bool CanReceiveFriendsLevelReward(int friendsLevel)
		{
			// For example, with `friendsLevel` 12, level 10 can be claimed if it is unclaimed, but
			// level 15 cannot.
			return (!IsReceivedFriendsLevelReward(friendsLevel) && this.friendsLevel >= friendsLevel);
		}

		public void SetRewardedFriendsLevel(int friendsLevel)
		{
			// A level already claimed is logged as an error and not added again.
			if(mRewardedFriendsLevels.Contains(friendsLevel))
			{
				LogMon.LogError("Player.SetRewardedFriendsLevel() error : Already Rewarded, Player(" + this.debugInfo + ") !!!");
				return;
			}

			LogMon.Log("Player.SetRewardedFriendsLevel() : FriendsLevel(" + friendsLevel.ToString() + ")");
			mRewardedFriendsLevels.Add(friendsLevel);
			// Sorting keeps the highest claimed level last for `maxRewardedFriendsLevel`.
			mRewardedFriendsLevels.Sort();
			this.MakeDirty();
			
			// Recounts the rewards still open after this claim.
			RefreshFriendsRewardCount();
		}

		public void RefreshFriendsLevel()
		{
			if(loginUser == null || !SNSManager.instance)
				return;

			int newFriendsLevel = 0;
			int friendLevelCap = SNSManager.instance.friendLevelCap;
			// A cap of zero or below means no cap.
			if(friendLevelCap <= 0)
				friendLevelCap = int.MaxValue;

			for(int i = 0; i < loginUser.friendList.Count; ++i)
			{
				var friendUser = loginUser.friendList[i];
				if(friendUser == null)
					continue;

				var levelString = friendUser.GetSnsCustomData("Level");
				int friendLevel;
				// Friends with no level value, or one that is not a number, add nothing.
				if(string.IsNullOrEmpty(levelString) || !int.TryParse(levelString, out friendLevel))
					continue;

				// For example, with a cap of 30, friends at levels 45 and 12 add 30 + 12 = 42.
				newFriendsLevel += Mathf.Min(friendLevelCap, friendLevel);
			}

			this.friendsLevel = newFriendsLevel;
			// Here the count comes from `SNSManager.GetRewardCount`, not from the local loop in
			// `RefreshFriendsRewardCount`.
			this.friendsRewardCount = SNSManager.instance.GetRewardCount(this);
		}

		public void RefreshFriendsRewardCount()
		{
			if(!SNSManager.instance)
				return;

			int newCount = 0;
			for(int i = 0; i < SNSManager.instance.friendsRewards.Count; ++i)
			{
				var friendsReward = SNSManager.instance.friendsRewards[i];
				// For example, with `friendsLevel` 42, rewards at 10, 20 and 50, and 10 already
				// claimed, only 20 counts, giving 1.
				if(this.friendsLevel < friendsReward.level)
					continue;

				if(mRewardedFriendsLevels.Contains(friendsReward.level))
					continue;

				++newCount;
			}

			this.friendsRewardCount = newCount;
		}
	}
}
