/*
 * Extends the library SNS manager with friend-level rewards: an inspector list of FriendsReward
 * entries, each holding a level and the items it grants, which an editor button can sort by level.
 * After a successful friends response for the player's own user id, the player's friend level is
 * refreshed. GetRewardCount counts levels the player has reached but not yet claimed, and
 * GetReward finds an entry by exact level.
 */
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.SNS;
using NorneFen.UI;
using NorneFen.Util;
using UnityEngine;

namespace TORRILIO
{
	public class SNSManager : NorneFen.SNS.SNSManager
	{
		[System.Serializable]
		public class FriendsReward : IDataContainer, System.IComparable
		{
			[DataObservable] public int					level;
			public ItemRefererList						rewards = new ItemRefererList();

			public int CompareTo(object obj)
			{
				// Sorts ascending by level.
				return level - ((FriendsReward)obj).level;
			}

			public bool ReceiveReward(Character character)
			{
				if (!character)
					return false;

				// Needs one empty inventory slot per reward entry. Otherwise it shows a popup and
				// grants nothing.
				if (character.itemInventory.emptySlots < rewards.Count)
				{
					UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot", -1.0f);
					return false;
				}

				// Success means RewardItems returned a non-null result.
				return character.itemInventory.RewardItems(rewards, null, "FriendsList.Reward", string.Empty, "FriendsLevel", level.ToString()) != null;
			}
		}

		public int									friendLevelCap = 50;
		public List<FriendsReward>					friendsRewards = new List<FriendsReward>();

		[EditorButton("SortRewards")]
		public bool									sortRewards;

		/// <summary>
		/// Yields null if the registered base-class instance is not this subclass.
		/// </summary>
		public static new SNSManager instance
		{
			get { return ManagerBase<NorneFen.SNS.SNSManager>.instance as SNSManager; }
		}

		public void SortRewards()
		{
			friendsRewards.Sort();
		}

		// 친구 정보의 갱신이 일어나면 Player 객체의 정보도 갱신해준다.
		protected override void OnResponseFriends(RequestPacket request, ResponsePacket response)
		{
			base.OnResponseFriends(request, response);

			if (response.errorCode != NetworkErrorCode.OK) return;

			var packetData = response.packetData as SNSFriendsResponse;

			// Responses about other users' friend lists leave the player untouched.
			if (D.selfPlayer == null || packetData == null || packetData.UserId != D.selfPlayer.userId) return;

			D.selfPlayer.RefreshFriendsLevel();
		}

		public int GetRewardCount(Player player)
		{
			if (!player) return 0;

			var rewardCount = 0;

			for (var i = 0; i < friendsRewards.Count; ++i)
			{
				// For example, with friendsLevel 12, entries at 5, 10 and 15, and 5 already
				// claimed, only 10 is counted, giving 1.
				if (player.friendsLevel < friendsRewards[i].level) continue;

				// 이미 받은 보상인 경우
				if (player.IsReceivedFriendsLevelReward(friendsRewards[i].level)) continue;

				++rewardCount;
			}

			return rewardCount;
		}

		public FriendsReward GetReward(int friendsLevel)
		{
			for (var i = 0; i < friendsRewards.Count; ++i)
			{
				// With duplicate levels, the first entry in list order is returned.
				if (friendsLevel == friendsRewards[i].level)
					return friendsRewards[i];
			}

			return null;
		}
	}
}
